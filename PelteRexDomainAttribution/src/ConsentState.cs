namespace PelteRex.Domain.Attribution
{
    // 사용자 동의 상태를 구분하는 값이다.
    public enum ConsentState
    {
        /// <summary>
        /// Unknown is the default value, so a state that was never set counts as undecided.
        /// </summary>
        Unknown,
        Granted,
        Denied
    }
}

namespace PelteRex.Domain.Attribution
{
    // 동의가 unknown일 때 우선순위별 처리 방식을 나타낸다.
    public enum ConsentUnknownPolicy
    {
        /// <summary>
        /// RejectEvent is the default value when the policy is not set.
        /// </summary>
        RejectEvent,
        QueueUntilDecision
    }
}

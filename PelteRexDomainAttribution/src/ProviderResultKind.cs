namespace PelteRex.Domain.Attribution
{
    // provider SDK가 전송 요청을 받아들였는지와 실패 성격을 구분한다.
    public enum ProviderResultKind
    {
        /// <summary>
        /// RetryableFailure and PermanentFailure correspond to the RetryPending and FailedPermanent
        /// delivery states.
        /// </summary>
        AcceptedBySdk,
        RetryableFailure,
        PermanentFailure,
        Unsupported
    }
}

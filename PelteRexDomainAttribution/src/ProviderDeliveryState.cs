namespace PelteRex.Domain.Attribution
{
    // 공급자별 전송 상태를 구분하는 값이다.
    public enum ProviderDeliveryState
    {
        /// <summary>
        /// Pending is the default value for a new delivery record.
        /// </summary>
        Pending,
        Dispatching,
        AcceptedBySdk,
        RetryPending,
        FailedPermanent,
        Unsupported,
        Suppressed
    }
}

namespace PelteRex.Domain.Attribution
{
    // 이벤트 입력이 저장 경로에 진입한 결과다.
    public enum TrackingReceiptState
    {
        /// <summary>
        /// Persisted is the only state meaning the event entered the store.
        /// </summary>
        Persisted,
        Duplicate,
        Rejected,
        NotInitialized,
        StorageFailure
    }
}

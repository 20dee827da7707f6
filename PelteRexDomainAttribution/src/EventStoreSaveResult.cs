namespace PelteRex.Domain.Attribution
{
    // 저장소 저장의 정상 결과를 구분한다.
    public enum EventStoreSaveResult
    {
        /// <summary>
        /// Saved is the default value, so an uninitialized result reads as success.
        /// </summary>
        Saved,
        Duplicate,
        CapacityExceeded
    }
}

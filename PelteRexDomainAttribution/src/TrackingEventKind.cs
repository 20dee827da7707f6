namespace PelteRex.Domain.Attribution
{
    // 입력 이벤트의 의미별 종류다.
    public enum TrackingEventKind
    {
        /// <summary>
        /// Selects which provider contract a tracked event is sent through.
        /// </summary>
        Event,
        Purchase,
        AdRevenue
    }
}

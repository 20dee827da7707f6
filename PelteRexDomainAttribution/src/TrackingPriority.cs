namespace PelteRex.Domain.Attribution
{
    // 이벤트 전송과 보관 우선순위를 나타낸다.
    public enum TrackingPriority
    {
        /// <summary>
        /// Values rise from Low to Critical, so ordered comparisons depend on this declaration
        /// order.
        /// </summary>
        Low,
        Normal,
        High,
        Critical
    }
}

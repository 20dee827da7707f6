namespace PelteRex.Domain.Attribution
{
    // 이벤트 이름을 비교하는 방식을 나타낸다.
    public enum EventRouteMatchType
    {
        /// <summary>
        /// Exact is the default value when the match type is not set.
        /// </summary>
        Exact,
        Prefix,
        Wildcard
    }
}

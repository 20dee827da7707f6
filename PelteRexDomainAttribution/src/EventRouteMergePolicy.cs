namespace PelteRex.Domain.Attribution
{
    // 여러 route가 매치될 때 provider 결과 병합 방식을 나타낸다.
    public enum EventRouteMergePolicy
    {
        /// <summary>
        /// Additive combines providers from every matching route. FirstMatch uses only the first
        /// match.
        /// </summary>
        Additive,
        FirstMatch
    }
}

namespace PelteRex.Domain.Attribution
{
    // JSON 직렬화 시 원본 스칼라 타입을 보존하기 위한 값 종류다.
    public enum TrackingValueKind
    {
        /// <summary>
        /// Keeps the original scalar type of a value through JSON serialization.
        /// </summary>
        String,
        Boolean,
        Int64,
        Double,
        Decimal
    }
}

namespace PelteRex.Domain.Attribution.Testing
{
    // 테스트 공급자의 실패 분류와 예외 경로를 선택하는 동작 값이다.
    public enum MockProviderBehavior
    {
        /// <summary>
        /// Throw tests the exception path, while the other values test returned result kinds.
        /// </summary>
        Accept,
        Retryable,
        Permanent,
        Unsupported,
        Throw
    }
}

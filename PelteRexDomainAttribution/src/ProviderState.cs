/*
 * Names the provider lifecycle stages, from unregistered through waiting and initializing to
 * ready, failed or disabled.
 */
namespace PelteRex.Domain.Attribution
{
    // 공급자의 현재 라이프사이클 상태다.
    public enum ProviderState
    {
        NotRegistered,
        Registered,
        WaitingForConsent,
        WaitingForIdentity,
        Initializing,
        Ready,
        RetryPending,
        Failed,
        Disabled
    }
}

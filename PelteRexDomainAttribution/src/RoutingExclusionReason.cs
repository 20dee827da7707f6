/*
 * Names the reasons a provider can be left out when an event is routed.
 */
namespace PelteRex.Domain.Attribution
{
    // 라우팅에서 제외된 이유다.
    public enum RoutingExclusionReason
    {
        Disabled,
        ConsentNotGranted,
        MissingCapability,
        NoMatchingRoute,
        DuplicateRule,
        ProviderNotRegistered
    }
}

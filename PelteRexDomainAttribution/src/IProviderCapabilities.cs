namespace PelteRex.Domain.Attribution
{
    // 공급자별 optional 기능을 명시하는 계약이다.
    public interface IProviderCapabilities
    {
        /// <summary>
        /// Declares optional features, so routing can exclude a provider with MissingCapability
        /// instead of probing its interfaces.
        /// </summary>
        ProviderCapabilities Capabilities { get; }
    }
}

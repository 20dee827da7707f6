using System.Security.Cryptography;

namespace PelteRex.Domain.Attribution
{
    /// <summary>Consent settings to apply to the AdTrace SDK: measurement consent, optional third-party sharing and whether the SDK is disabled.</summary>
    public struct AdTraceConsentPlan
    {
        /// <summary>
        /// Measurement consent that is applied to the AdTrace SDK.
        /// </summary>
        public bool measurementConsent;
        /// <summary>
        /// Null means third-party sharing is left unchanged.
        /// </summary>
        public bool? thirdPartySharing;
        public bool disableSdk;
    }
}

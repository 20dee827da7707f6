/*
 * Holds one provider's attribution result as plain serializable fields; the nullable flags keep
 * "not reported" distinct from false.
 */
using System;

namespace PelteRex.Domain.Attribution
{
    [Serializable]
    public sealed class AttributionData
    {
        // The adapter name that produced this data.
        public string providerName;
        public string network;
        public string campaign;
        public string adGroup;
        public string creative;
        public string clickLabel;
        public string adid;
        public bool? isFirstLaunch;
        public bool? isOrganic;
        public string rawDataJson;
        public string receivedAtUtc;

        /// <summary>
        /// Every field is a string or a nullable bool, so the memberwise copy shares no mutable
        /// state with the original.
        /// </summary>
        public AttributionData Snapshot()
        {
            return (AttributionData)MemberwiseClone();
        }
    }
}

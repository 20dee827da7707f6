
/*
 * Carries one attribution result as a value type with the same text and cost fields as
 * AdTraceAttribution, and reports whether any identifying text field holds a value.
 */
namespace PelteRex.Domain.Attribution
{
    public struct AdTraceAttributionSnapshot
    {
        public string adid;
        public string network;
        public string campaign;
        public string adgroup;
        public string creative;
        public string clickLabel;
        public string trackerName;
        public string trackerToken;
        public string costType;
        public string costCurrency;
        /// <summary>
        /// Null when no cost was reported, which is not the same as a reported cost of 0.
        /// </summary>
        public double? costAmount;

        /// <summary>
        /// Only identifying text fields count; cost fields on their own do not make a snapshot
        /// non-empty.
        /// </summary>
        public bool HasAnyValue
        {
            get
            {
                // Null and empty strings both count as absent, so a default-constructed snapshot,
                // with every field null, reports false.
                return !string.IsNullOrEmpty(adid)
                    || !string.IsNullOrEmpty(network)
                    || !string.IsNullOrEmpty(campaign)
                    || !string.IsNullOrEmpty(adgroup)
                    || !string.IsNullOrEmpty(creative)
                    || !string.IsNullOrEmpty(clickLabel)
                    || !string.IsNullOrEmpty(trackerName)
                    || !string.IsNullOrEmpty(trackerToken);
            }
        }
    }
}

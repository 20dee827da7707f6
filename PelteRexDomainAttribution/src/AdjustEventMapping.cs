using System.Collections.Generic;

namespace PelteRex.Domain.Attribution
{
    /// <summary>Adjust's purchase/event callback schema rules and reserved names.</summary>
    public static class AdjustEventMapping
    {
        /// <summary>Adjust event tokens are exactly 12 alphanumerics from the dashboard.</summary>
        public const int EventTokenLength = 12;

        public static bool IsValidEventToken(string token)
        {
            // Exact length: only 12-character tokens pass, shorter or longer tokens are rejected.
            if (string.IsNullOrEmpty(token) || token.Length != EventTokenLength)
            {
                return false;
            }
            for (var i = 0; i < token.Length; i++)
            {
                var ch = token[i];
                var alnum = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9');
                if (!alnum)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Callback parameters for a tracking event. Purchase transactionId is the Adjust deduplication_id;
        /// revenue/currency travel via the separate value parameter overload, never duplicated as callback keys.
        /// </summary>
        public static Dictionary<string, string> BuildCallbackParameters(TrackingEvent trackingEvent, AttributionEventMapper mapper, int maximumValueLength)
        {
            var result = mapper.BuildParameters(trackingEvent, maximumValueLength);
            // Removal only matters when the mapper was built without these reserved keys; with
            // them in place BuildParameters has already dropped them.
            if (trackingEvent != null && trackingEvent.kind == TrackingEventKind.Purchase)
            {
                // "revenue"/"currency" are Adjust-reserved and travel via the value overload only.
                result.Remove("revenue");
                result.Remove("currency");
                // transactionId is deliberately left as a normal custom callback parameter (campaign
                // analysis) AND mapped to the implicit deduplication_id below. It must NOT be in
                // ReservedKeys, which would make BuildParameters silently drop it and lose both effects.
            }
            return result;
        }

        /// <summary>Dedup id for purchases: derived from the transactionId, so SDK retries cannot double count.</summary>
        public static string BuildDeduplicationId(TrackingEvent trackingEvent)
        {
            if (trackingEvent == null || trackingEvent.kind != TrackingEventKind.Purchase
                || string.IsNullOrWhiteSpace(trackingEvent.transactionId))
            {
                return null;
            }
            // Blank transaction ids give no id at all; otherwise the trimmed id gets a fixed
            // prefix, so the same transaction always gives the same id.
            return "selvoro_" + trackingEvent.transactionId.Trim();
        }

        /// <summary>Keys owned by event mappings/value semantics that generic parameters cannot shadow.</summary>
        public static readonly string[] ReservedKeys =
        {
            "revenue",
            "currency",
            "deduplication_id"
        };
    }
}

/*
 * Validates AdTrace event tokens and resolves them only from explicit mapper entries. It splits
 * mapped event parameters into callback and value dictionaries with the commerce keys removed. It
 * also converts an attribution snapshot into AttributionData, plans consent flags from per-purpose
 * consent states, and reduces a deferred deeplink to its host. Every member is static and keeps no
 * state. The only order to respect is inside the helpers: ToAttributionData relies on Clean,
 * IsOrganic and BuildRawJson, and BuildRawJson relies on AppendField writing a trailing comma that
 * it trims at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PelteRex.Domain.Attribution
{
    /// <summary>Pure, edit-mode testable AdTrace token / event / attribution mapping (no JSON, no native).</summary>
    public static class AdTraceEventMapping
    {
        /// <summary>
        /// Inclusive bounds: a 3-character token is rejected, and both 4 and 64 characters are
        /// accepted.
        /// </summary>
        public const int MinimumEventTokenLength = 4;
        public const int MaximumEventTokenLength = 64;

        /// <summary>
        /// Rejects null or empty input, then any length outside 4..64, then the first character
        /// that is not an ASCII letter or digit, so "ab12" passes and "ab-12" fails.
        /// </summary>
        public static bool IsValidEventToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            if (token.Length < MinimumEventTokenLength || token.Length > MaximumEventTokenLength)
            {
                return false;
            }
            for (var i = 0; i < token.Length; i++)
            {
                var ch = token[i];
                // Plain char-range tests rather than char.IsLetterOrDigit, so non-ASCII letters
                // and digits are rejected too.
                var alnum = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9');
                if (!alnum)
                {
                    return false;
                }
            }
            return true;
        }

        // Explicit mappings only: there is no "first 12/16 hex characters of the internal event name"
        // shipping fallback. A missing token is a loud configuration error, never a disguised plan.
        public static bool TryGetEventToken(AttributionEventMapper mapper, string internalEventName, out string token, out string error)
        {
            // Both outs are set first so every false return leaves token null, and every failing
            // return sets a message in error.
            token = null;
            error = null;
            if (mapper == null)
            {
                error = "No mapper.";
                return false;
            }
            // The explicit lookup trims the internal name and fails both when no entry exists and
            // when the configured value is blank.
            if (!mapper.TryGetExplicitProviderEventName(internalEventName, out var configured))
            {
                error = "No AdTrace event token configured for '" + internalEventName
                        + "'. Add an eventMappings entry (internalEventName -> panel token).";
                return false;
            }
            // A configured but malformed value fails separately, and the offending value is quoted
            // in the message to help locate the bad entry.
            if (!IsValidEventToken(configured))
            {
                error = "AdTrace event token '" + configured + "' for '" + internalEventName
                        + "' is invalid: expected " + MinimumEventTokenLength + "-" + MaximumEventTokenLength
                        + " alphanumeric characters from the AdTrace panel.";
                return false;
            }
            token = configured;
            return true;
        }

        /// <summary>
        /// A null mapper yields two empty dictionaries. Otherwise valueParameters is either empty
        /// or a full copy of the mapped callback parameters taken before any removal. Then revenue,
        /// currency and transaction_id are stripped from both dictionaries.
        /// </summary>
        public static void BuildEventParameters(
            TrackingEvent trackingEvent,
            AttributionEventMapper mapper,
            int maximumValueLength,
            bool includeValueParameters,
            out Dictionary<string, string> callbackParameters,
            out Dictionary<string, string> valueParameters)
        {
            callbackParameters = mapper != null
                ? mapper.BuildParameters(trackingEvent, maximumValueLength)
                : new Dictionary<string, string>(StringComparer.Ordinal);
            // A separate copy with an Ordinal comparer, so removals or later edits on one
            // dictionary do not affect the other.
            valueParameters = includeValueParameters
                ? new Dictionary<string, string>(callbackParameters, StringComparer.Ordinal)
                : new Dictionary<string, string>(StringComparer.Ordinal);
            // Removal matches the mapped provider key exactly and ordinally: "Revenue", or a key
            // mapped to another name, stays. Removing an absent key does nothing.
            callbackParameters.Remove("revenue");
            callbackParameters.Remove("currency");
            callbackParameters.Remove("transaction_id");
            valueParameters.Remove("revenue");
            valueParameters.Remove("currency");
            valueParameters.Remove("transaction_id");
        }

        /// <summary>
        /// Returns null when the snapshot reports no values. Otherwise display fields are trimmed,
        /// with blanks turned into null, while rawDataJson keeps the untrimmed values plus the
        /// tracker and cost fields.
        /// </summary>
        public static AttributionData ToAttributionData(AdTraceAttributionSnapshot snapshot, string providerName, DateTime receivedUtc)
        {
            if (!snapshot.HasAnyValue)
            {
                return null;
            }
            var data = new AttributionData
            {
                providerName = providerName,
                adid = Clean(snapshot.adid),
                network = Clean(snapshot.network),
                campaign = Clean(snapshot.campaign),
                adGroup = Clean(snapshot.adgroup),
                creative = Clean(snapshot.creative),
                clickLabel = Clean(snapshot.clickLabel),
                isOrganic = IsOrganic(snapshot.network),
                receivedAtUtc = receivedUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
                rawDataJson = BuildRawJson(snapshot)
            };
            // AdTrace has no first-launch signal distinct from a resolved attribution record.
            data.isFirstLaunch = null;
            return data;
        }

        /// <summary>
        /// Returns null for a blank network and otherwise a case-insensitive substring test. For
        /// example, "Organic Search" gives true and "Google Ads" gives false.
        /// </summary>
        public static bool? IsOrganic(string network)
        {
            if (string.IsNullOrWhiteSpace(network))
            {
                return null;
            }
            return network.Trim().IndexOf("organic", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// With no consent object, measurement is off, the SDK stays enabled and third-party
        /// sharing is left null. Otherwise the two flags are computed independently from analytics
        /// and attribution. For example, analytics Granted with attribution unset gives
        /// measurementConsent true and disableSdk false.
        /// </summary>
        public static AdTraceConsentPlan PlanConsent(ConsentSettings consent)
        {
            var plan = new AdTraceConsentPlan();
            if (consent == null)
            {
                plan.measurementConsent = false;
                plan.thirdPartySharing = null;
                plan.disableSdk = false;
                return plan;
            }
            var analytics = consent.Get(ConsentPurpose.Analytics);
            var attribution = consent.Get(ConsentPurpose.Attribution);
            var advertising = consent.Get(ConsentPurpose.Advertising);

            plan.measurementConsent = analytics == ConsentState.Granted || attribution == ConsentState.Granted;
            plan.disableSdk = analytics == ConsentState.Denied || attribution == ConsentState.Denied;
            // Advertising consent maps to three values: Denied gives false, Granted gives true,
            // and any other state gives null.
            if (advertising == ConsentState.Denied)
            {
                plan.thirdPartySharing = false;
            }
            else if (advertising == ConsentState.Granted)
            {
                plan.thirdPartySharing = true;
            }
            else
            {
                plan.thirdPartySharing = null;
            }
            return plan;
        }

        /// <summary>
        /// Builds a JSON object by hand, with every present value written as a JSON string,
        /// costAmount included. Absent or empty fields are left out entirely, so an empty snapshot
        /// produces "{}".
        /// </summary>
        public static string BuildRawJson(AdTraceAttributionSnapshot snapshot)
        {
            var sb = new StringBuilder(256);
            sb.Append('{');
            AppendField(sb, "adid", snapshot.adid);
            AppendField(sb, "network", snapshot.network);
            AppendField(sb, "campaign", snapshot.campaign);
            AppendField(sb, "adgroup", snapshot.adgroup);
            AppendField(sb, "creative", snapshot.creative);
            AppendField(sb, "clickLabel", snapshot.clickLabel);
            AppendField(sb, "trackerName", snapshot.trackerName);
            AppendField(sb, "trackerToken", snapshot.trackerToken);
            AppendField(sb, "costType", snapshot.costType);
            AppendField(sb, "costCurrency", snapshot.costCurrency);
            if (snapshot.costAmount.HasValue)
            {
                // Invariant culture keeps the decimal separator a '.' whatever the device locale
                // is.
                AppendField(sb, "costAmount", snapshot.costAmount.Value.ToString(CultureInfo.InvariantCulture));
            }
            // Each field ends with a comma. If nothing was appended, the last character is still
            // '{' and no trim happens.
            if (sb[sb.Length - 1] == ',')
            {
                sb.Length--;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Skips null or empty values. Keys are written unescaped, which the literal keys above
        /// allow. Control characters are dropped rather than escaped, so "a\nb" becomes "ab". A
        /// quote or backslash gets a preceding backslash, so a"b becomes a\"b.
        /// </summary>
        private static void AppendField(StringBuilder builder, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            builder.Append('"').Append(key).Append("\":\"");
            for (var i = 0; i < value.Length; i++)
            {
                var ch = value[i];
                if (char.IsControl(ch))
                {
                    continue;
                }
                if (ch == '"' || ch == '\\')
                {
                    builder.Append('\\');
                }
                builder.Append(ch);
            }
            builder.Append("\",");
        }

        /// <summary>
        /// Returns null for blank input and the host of an absolute URI otherwise, so paths and
        /// query strings are never returned. A relative string such as "promo/1" yields "unparsed".
        /// </summary>
        public static string DeferredDeeplinkHost(string deeplink)
        {
            if (string.IsNullOrWhiteSpace(deeplink))
            {
                return null;
            }
            return Uri.TryCreate(deeplink, UriKind.Absolute, out var parsed) ? parsed.Host : "unparsed";
        }

        /// <summary>
        /// Shared trim step: whitespace-only becomes null, and anything else is trimmed.
        /// </summary>
        private static string Clean(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}

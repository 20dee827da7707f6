/*
 * Defines AppsFlyer's reserved af_* parameter keys, validates event names, and turns a tracking
 * event into an AppsFlyer parameter dictionary. BuildEventParameters first lets the mapper
 * translate and filter the generic parameters. For purchases it then writes the reserved commerce
 * keys into that same dictionary. ReservedKeys exposes the reserved set, so a mapper constructed
 * with it drops generic parameters that would land on those keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelteRex.Domain.Attribution
{
    /// <summary>AppsFlyer reserved af_* event names, parameter keys, and purchase mapping.</summary>
    public static class AppsFlyerEventMapping
    {
        /// <summary>AppsFlyer's reserved purchase/revenue event name.</summary>
        public const string PurchaseEventName = "af_purchase";

        public const string Revenue = "af_revenue";
        public const string Currency = "af_currency";
        public const string Quantity = "af_quantity";
        public const string ContentId = "af_content_id";
        public const string ContentType = "af_content_type";
        public const string OrderId = "af_order_id";
        public const string Price = "af_price";
        public const string ContentList = "af_content_list";
        public const string ReceiptId = "af_receipt_id";
        public const string Validated = "af_validated";
        public const string CustomerUserId = "af_customer_user_id";

        /// <summary>AppsFlyer limits event names to 45 characters.</summary>
        public const int MaximumEventNameLength = 45;

        /// <summary>
        /// Backs ReservedKeys; the order of entries has no effect.
        /// </summary>
        private static readonly string[] Reserved =
        {
            Revenue, Currency, Quantity, ContentId, ContentType, OrderId, Price, ContentList, ReceiptId,
            Validated, CustomerUserId
        };

        public static IEnumerable<string> ReservedKeys { get { return Reserved; } }

        /// <summary>
        /// Accepts 1 to 45 characters of ASCII letters, digits or underscore. For example,
        /// "af_purchase" passes and "level-up" fails.
        /// </summary>
        public static bool IsValidEventName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > MaximumEventNameLength)
            {
                return false;
            }
            for (var i = 0; i < name.Length; i++)
            {
                var ch = name[i];
                var ok = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_';
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds AppsFlyer parameters from a Selvoro event. Purchase maps to AppsFlyer's reserved schema:
        /// revenue / currency (ISO 4217 uppercased), quantity, content id and content type.
        /// All non-purchase parameters pass through the mapper unchanged.
        /// </summary>
        public static Dictionary<string, string> BuildEventParameters(TrackingEvent trackingEvent, AttributionEventMapper mapper, int maximumValueLength)
        {
            // The mapper must be non-null because it is dereferenced without a check. A null event
            // still yields an empty dictionary from the mapper.
            var result = mapper.BuildParameters(trackingEvent, maximumValueLength);
            if (trackingEvent == null)
            {
                return result;
            }

            if (trackingEvent.kind == TrackingEventKind.Purchase)
            {
                // Revenue and quantity are always written for a purchase, overwriting any mapped
                // value with the same key. Currency is uppercased, so "usd" becomes "USD", and is
                // only set when present.
                result[Revenue] = trackingEvent.Amount.ToString(CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(trackingEvent.currency))
                {
                    result[Currency] = trackingEvent.currency.ToUpperInvariant();
                }
                result[Quantity] = trackingEvent.quantity.ToString(CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(trackingEvent.productId))
                {
                    result[ContentId] = trackingEvent.productId;
                }
                // Content type is only defaulted, so a generic parameter mapped to af_content_type
                // keeps its value.
                if (!result.ContainsKey(ContentType))
                {
                    result[ContentType] = "inapp_purchase";
                }
            }

            return result;
        }
    }
}

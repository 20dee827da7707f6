/*
 * Defines the event model. TrackingParameter is a tagged value whose kind says which field holds
 * the data. TrackingParameters is a keyed, ordered collection of them, built through Add or from a
 * dictionary. TrackingEvent is the serializable record, with generic parameters plus purchase and
 * ad-revenue fields. Conversion accepts only strings, booleans, integer types that fit in a long,
 * finite floats and decimals, and stores decimals as invariant text. PurchaseEvent and
 * AdRevenueEvent are input shapes with decimal amounts and a parameter collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelteRex.Domain.Attribution
{
    // A typed parameter.
    [Serializable]
    public sealed class TrackingParameter
    {
        /// <summary>
        /// Only the field matching kind carries meaning; Decimal values also live in stringValue as
        /// invariant text, so that field serves two kinds.
        /// </summary>
        public string key;
        public TrackingValueKind kind;
        public string stringValue;
        public long longValue;
        public double doubleValue;
        public bool boolValue;

        // The invariant-culture text representation.
        public string ToInvariantString()
        {
            // Double uses the "R" round-trip format so the text parses back to the same double;
            // Decimal and String both fall through to stringValue, and a null string yields "".
            switch (kind)
            {
                case TrackingValueKind.Boolean: return boolValue ? "true" : "false";
                case TrackingValueKind.Int64: return longValue.ToString(CultureInfo.InvariantCulture);
                case TrackingValueKind.Double: return doubleValue.ToString("R", CultureInfo.InvariantCulture);
                default: return stringValue ?? string.Empty;
            }
        }

        // A value usable as a number. False for strings/bool.
        public bool TryGetDouble(out double value)
        {
            // Int64 values beyond 2^53 lose precision when widened. For NaN or Infinity the value
            // is still assigned but false is returned. Decimal parses stringValue, and a failed
            // parse returns false with 0.
            switch (kind)
            {
                case TrackingValueKind.Int64:
                    value = longValue;
                    return true;
                case TrackingValueKind.Double:
                    value = doubleValue;
                    return !double.IsNaN(value) && !double.IsInfinity(value);
                case TrackingValueKind.Decimal:
                    return double.TryParse(stringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
                default:
                    value = 0;
                    return false;
            }
        }

        public TrackingParameter Snapshot()
        {
            return new TrackingParameter {
                key = key, kind = kind, stringValue = stringValue,
                longValue = longValue, doubleValue = doubleValue, boolValue = boolValue
            };
        }

        internal static bool TryCreate(string key, object value, out TrackingParameter parameter)
        {
            parameter = null;
            // A blank key or null value fails before anything is created, leaving parameter null.
            if (string.IsNullOrWhiteSpace(key) || value == null) return false;

            Type type = value.GetType();
            // Keys are trimmed, so " score " and "score" become the same key. From here on the out
            // value is non-null even on later failure paths, so callers must go by the return
            // value alone.
            parameter = new TrackingParameter { key = key.Trim() };
            if (value is string)
            {
                parameter.kind = TrackingValueKind.String;
                parameter.stringValue = (string)value;
                return true;
            }
            if (value is bool)
            {
                parameter.kind = TrackingValueKind.Boolean;
                parameter.boolValue = (bool)value;
                return true;
            }
            // Exact type match: a boxed enum or char is integral underneath but falls through to
            // false.
            if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) || type == typeof(int) || type == typeof(uint) || type == typeof(long))
            {
                parameter.kind = TrackingValueKind.Int64;
                parameter.longValue = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return true;
            }
            if (type == typeof(ulong))
            {
                ulong unsigned = (ulong)value;
                // Values above long.MaxValue (9,223,372,036,854,775,807) are rejected rather than
                // wrapped to a negative number.
                if (unsigned > long.MaxValue) return false;
                parameter.kind = TrackingValueKind.Int64;
                parameter.longValue = (long)unsigned;
                return true;
            }
            if (type == typeof(float) || type == typeof(double))
            {
                // Floats are widened first, so a float NaN or Infinity is rejected too.
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(number) || double.IsInfinity(number)) return false;
                parameter.kind = TrackingValueKind.Double;
                parameter.doubleValue = number;
                return true;
            }
            if (type == typeof(decimal))
            {
                parameter.kind = TrackingValueKind.Decimal;
                // For example, 9.99m is stored as "9.99" whatever the current culture.
                parameter.stringValue = ((decimal)value).ToString(CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        public object ToObject()
        {
            switch (kind)
            {
                case TrackingValueKind.Boolean: return boolValue;
                // Boxed as long even when the input was an int.
                case TrackingValueKind.Int64: return longValue;
                case TrackingValueKind.Double: return doubleValue;
                case TrackingValueKind.Decimal:
                    decimal result;
                    // If the stored text no longer parses, the raw string is returned instead of
                    // throwing.
                    return decimal.TryParse(stringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? (object)result : stringValue;
                default: return stringValue;
            }
        }
    }

    /// <summary>
    /// Ordered list with ordinal key comparison, so "Level" and "level" are separate entries; every
    /// lookup is a linear scan.
    /// </summary>
    public sealed class TrackingParameters
    {
        private readonly List<TrackingParameter> values = new List<TrackingParameter>();

        public int Count { get { return values.Count; } }

        // Throws on invalid input.
        public TrackingParameters Add(string key, object value)
        {
            // Rejects the same inputs that TryCreate refuses: blank key, null, unsupported type,
            // oversized ulong and non-finite numbers.
            TrackingParameter converted;
            if (!TrackingParameter.TryCreate(key, value, out converted))
            {
                throw new ArgumentException("Parameter key/value is invalid or unsupported.", "value");
            }
            for (int index = 0; index < values.Count; index++)
            {
                // An existing key is replaced in place and keeps its position; Add("level",
                // 3).Add("level", 4) leaves one entry holding 4.
                if (string.Equals(values[index].key, converted.key, StringComparison.Ordinal))
                {
                    values[index] = converted;
                    return this;
                }
            }
            values.Add(converted);
            return this;
        }

        public bool TryGet(string key, out TrackingParameter parameter)
        {
            // The requested key is not trimmed, unlike stored keys, so TryGet(" level ") misses an
            // entry added as " level ".
            for (int index = 0; index < values.Count; index++)
            {
                if (string.Equals(values[index].key, key, StringComparison.Ordinal))
                {
                    parameter = values[index];
                    return true;
                }
            }
            parameter = null;
            return false;
        }

        public List<TrackingParameter> Snapshot()
        {
            // Deep copy, so changes to the result never reach this collection.
            List<TrackingParameter> copy = new List<TrackingParameter>(values.Count);
            for (int index = 0; index < values.Count; index++) copy.Add(values[index].Snapshot());
            return copy;
        }

        public static bool TryFrom(IDictionary<string, object> source, int maximumCount, out TrackingParameters parameters, out string error, int maximumValueLength = int.MaxValue)
        {
            parameters = new TrackingParameters();
            error = null;
            // A null source succeeds with an empty collection.
            if (source == null) return true;
            // The count is checked before any conversion; a negative limit rejects every non-null
            // source, even an empty one.
            if (maximumCount < 0 || source.Count > maximumCount)
            {
                error = "Parameter count exceeds the configured limit.";
                return false;
            }
            foreach (KeyValuePair<string, object> entry in source)
            {
                TrackingParameter parameter;
                // One bad entry fails the whole call, and parameters then holds only the entries
                // converted so far.
                if (!TrackingParameter.TryCreate(entry.Key, entry.Value, out parameter))
                {
                    error = "Parameter contains an empty key, null, unsupported type, or non-finite number.";
                    return false;
                }
                // Only String values are cut, and a non-positive limit turns cutting off; with a
                // limit of 512, a 600-character value keeps its first 512 characters.
                if (maximumValueLength > 0 && parameter.kind == TrackingValueKind.String && parameter.stringValue != null && parameter.stringValue.Length > maximumValueLength)
                {
                    parameter.stringValue = parameter.stringValue.Substring(0, maximumValueLength);
                }
                // Appended directly, without the replace-by-key step that Add performs.
                parameters.values.Add(parameter);
            }
            return true;
        }
    }

    [Serializable]
    public sealed class TrackingEvent
    {
        public string eventId;
        public int schemaVersion = 1;
        public string eventName;
        public string idempotencyKey;
        public ConsentPurpose purpose;
        public TrackingEventKind kind;
        public TrackingPriority priority = TrackingPriority.Normal;
        public string userId;
        public string createdAtUtc;
        public long expiresAtUnixMilliseconds;
        public List<TrackingParameter> parameters = new List<TrackingParameter>();

        public string transactionId;
        public string productId;
        // Decimal is not JsonUtility serializable, so the value travels as its invariant string.
        public string amountInvariant;
        public string currency;
        public int quantity = 1;

        public string adNetwork;
        public string adUnit;
        public string adFormat;
        public string placement;
        public string precision;

        public decimal Amount
        {
            get
            {
                decimal value;
                // Null, empty or unparseable text reads as zero, so this property cannot tell a
                // missing amount from a zero amount.
                return decimal.TryParse(amountInvariant, NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : decimal.Zero;
            }
            // Writes invariant text, for example 4.99m becomes "4.99".
            set { amountInvariant = value.ToString(CultureInfo.InvariantCulture); }
        }

        public TrackingEvent Snapshot()
        {
            // MemberwiseClone already copies the strings and value fields; only the parameters
            // list is rebuilt, since the clone would otherwise share it. Null entries are dropped
            // and a null list becomes empty.
            TrackingEvent copy = (TrackingEvent)MemberwiseClone();
            copy.parameters = new List<TrackingParameter>(parameters != null ? parameters.Count : 0);
            if (parameters != null)
            {
                for (int index = 0; index < parameters.Count; index++)
                {
                    if (parameters[index] != null) copy.parameters.Add(parameters[index].Snapshot());
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// Purchase input that holds the price as a decimal directly, unlike TrackingEvent's
    /// invariant-string amount.
    /// </summary>
    [Serializable]
    public sealed class PurchaseEvent
    {
        public string transactionId;
        public string productId;
        public decimal price;
        public string currency;
        public int quantity = 1;
        public TrackingParameters additionalParameters;
    }

    /// <summary>
    /// Ad revenue input shaped like PurchaseEvent, with network, unit, format and placement
    /// descriptors in place of product fields.
    /// </summary>
    [Serializable]
    public sealed class AdRevenueEvent
    {
        public decimal revenue;
        public string currency;
        public string adNetwork;
        public string adUnit;
        public string adFormat;
        public string placement;
        public string precision;
        public TrackingParameters additionalParameters;
    }
}

/*
 * AttributionEventMapper builds three ordinal lookup tables once in its constructor: event names,
 * parameter keys and reserved keys. It then uses them to translate names and to turn an event's
 * parameter list into a provider dictionary without reserved keys. AttributionProviderSettings
 * wraps a possibly null provider config and reads typed values from its key/value list. Its Get,
 * GetBool and GetInt return defaults when a value is missing, while GetRequired throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelteRex.Domain.Attribution
{
    /// <summary>Maps product event/parameter names onto provider-owned names and reserved-key rules.</summary>
    public sealed class AttributionEventMapper
    {
        private readonly string providerName;
        /// <summary>
        /// Keys and values are trimmed when stored, and lookups are ordinal, so they are
        /// case-sensitive.
        /// </summary>
        private readonly Dictionary<string, string> eventNames = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> parameterNames = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Stored exactly as given, with no trimming, and compared ordinally.
        /// </summary>
        private readonly HashSet<string> reservedKeys = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Skips null entries and entries with a blank side. Duplicate internal names are written
        /// through the indexer, so the last mapping wins: two entries for "level_up" keep the
        /// second.
        /// </summary>
        public AttributionEventMapper(
            string providerName,
            IEnumerable<AttributionEventMapping> eventMappings,
            IEnumerable<AttributionParameterMapping> parameterMappings,
            IEnumerable<string> reservedParameterKeys = null)
        {
            this.providerName = providerName ?? string.Empty;
            if (eventMappings != null)
            {
                foreach (var mapping in eventMappings)
                {
                    if (mapping != null && !string.IsNullOrWhiteSpace(mapping.internalEventName)
                        && !string.IsNullOrWhiteSpace(mapping.providerEventName))
                    {
                        eventNames[mapping.internalEventName.Trim()] = mapping.providerEventName.Trim();
                    }
                }
            }
            if (parameterMappings != null)
            {
                foreach (var mapping in parameterMappings)
                {
                    if (mapping != null && !string.IsNullOrWhiteSpace(mapping.internalKey)
                        && !string.IsNullOrWhiteSpace(mapping.providerKey))
                    {
                        parameterNames[mapping.internalKey.Trim()] = mapping.providerKey.Trim();
                    }
                }
            }
            if (reservedParameterKeys != null)
            {
                foreach (var key in reservedParameterKeys)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        reservedKeys.Add(key);
                    }
                }
            }
        }

        public string ProviderName { get { return providerName; } }

        /// <summary>
        /// Fails only for a blank name. Any other name succeeds, with either the configured
        /// provider name or the trimmed input.
        /// </summary>
        public bool TryGetProviderEventName(string internalEventName, out string providerEventName)
        {
            providerEventName = null;
            if (string.IsNullOrWhiteSpace(internalEventName))
            {
                return false;
            }
            // Explicit config wins (built-in stable events included); otherwise the stable name passes
            // through unchanged. Exact identity and payload remain the adapter's responsibility.
            if (eventNames.TryGetValue(internalEventName, out var configured) && !string.IsNullOrWhiteSpace(configured))
            {
                providerEventName = configured;
                return true;
            }
            providerEventName = internalEventName.Trim();
            return true;
        }

        /// <summary>True only when ProviderConfig explicitly maps this event (no pass-through).</summary>
        public bool TryGetExplicitProviderEventName(string internalEventName, out string providerEventName)
        {
            providerEventName = null;
            if (string.IsNullOrWhiteSpace(internalEventName))
            {
                return false;
            }
            // The name is trimmed to match the trimmed keys stored by the constructor.
            if (!eventNames.TryGetValue(internalEventName.Trim(), out providerEventName))
            {
                return false;
            }
            return !string.IsNullOrWhiteSpace(providerEventName);
        }

        /// <summary>
        /// Returns null for a blank key, the configured provider key when one exists, and the
        /// trimmed input otherwise.
        /// </summary>
        public string MapParameterKey(string internalKey)
        {
            if (string.IsNullOrWhiteSpace(internalKey))
            {
                return null;
            }
            if (parameterNames.TryGetValue(internalKey, out var configured))
            {
                return configured;
            }
            return internalKey.Trim();
        }

        /// <summary>
        /// Callers pass the already-mapped provider key, so reservation applies to provider names,
        /// not internal names.
        /// </summary>
        public bool IsReserved(string key)
        {
            return !string.IsNullOrEmpty(key) && reservedKeys.Contains(key);
        }

        /// <summary>
        /// Maps raw event parameters into provider names. Reserved keys are excluded so a public
        /// parameter can never overwrite a provider-owned commerce/measurement field.
        /// </summary>
        public Dictionary<string, string> BuildParameters(TrackingEvent trackingEvent, int maximumValueLength)
        {
            // Always returns a new dictionary, which callers may freely change. Parameters with a
            // null entry or empty key are skipped, as are keys that map to nothing or to a
            // reserved name. When two internal keys map to the same provider key, the later one
            // wins.
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            if (trackingEvent == null || trackingEvent.parameters == null)
            {
                return result;
            }
            for (var i = 0; i < trackingEvent.parameters.Count; i++)
            {
                var parameter = trackingEvent.parameters[i];
                if (parameter == null || string.IsNullOrEmpty(parameter.key))
                {
                    continue;
                }
                var providerKey = MapParameterKey(parameter.key);
                if (string.IsNullOrEmpty(providerKey) || IsReserved(providerKey))
                {
                    continue;
                }
                var value = parameter.ToInvariantString();
                // A limit of zero or less means no truncation. For example, with a limit of 5,
                // "abcdefgh" becomes "abcde".
                if (maximumValueLength > 0 && value != null && value.Length > maximumValueLength)
                {
                    value = value.Substring(0, maximumValueLength);
                }
                // A null value is stored as an empty string, so no dictionary value is ever null.
                result[providerKey] = value ?? string.Empty;
            }
            return result;
        }
    }

    /// <summary>Typed provider name/environment + settings lookup over a generic string table (serializer supplies keys).</summary>
    public sealed class AttributionProviderSettings
    {
        /// <summary>
        /// May be null; every member below falls back to an empty value or a default.
        /// </summary>
        private readonly AttributionProviderConfig config;

        public AttributionProviderSettings(AttributionProviderConfig config)
        {
            this.config = config;
        }

        public string ProviderName
        {
            get { return config == null || config.providerName == null ? string.Empty : config.providerName.Trim(); }
        }

        public AttributionEnvironment Environment
        {
            // Defaults to Production when there is no config.
            get { return config == null ? AttributionEnvironment.Production : config.environment; }
        }

        public IEnumerable<AttributionEventMapping> EventMappings
        {
            get { return config != null && config.eventMappings != null ? config.eventMappings : new AttributionEventMapping[0]; }
        }

        /// <summary>
        /// A linear scan with trimmed, case-insensitive key matching, where the first match wins.
        /// It returns true even when the stored value is null or blank, so use Get for a cleaned
        /// value.
        /// </summary>
        public bool TryGet(string key, out string value)
        {
            value = null;
            if (config == null || config.settings == null || string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            // Derived per lookup: stays correct across domain reloads without serializer state.
            for (var i = 0; i < config.settings.Count; i++)
            {
                var setting = config.settings[i];
                if (setting != null && !string.IsNullOrEmpty(setting.key) &&
                    string.Equals(setting.key.Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    value = setting.value;
                    return true;
                }
            }
            return false;
        }

        public string Get(string key)
        {
            // Blank values become null, and anything else is trimmed.
            return TryGet(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;
        }

        /// <summary>
        /// Throws for a missing, null or blank value, passing errorType to the exception.
        /// </summary>
        public string GetRequired(string key, string errorType)
        {
            var value = Get(key);
            if (string.IsNullOrEmpty(value))
            {
                throw new ProviderInitializationException(errorType, "Missing required provider setting '" + key + "'.");
            }
            return value;
        }

        /// <summary>
        /// Only an absent or blank value uses the fallback. "true", "1" and "yes"
        /// (case-insensitive) give true, and any other text, such as "on", gives false.
        /// </summary>
        public bool GetBool(string key, bool fallback)
        {
            var value = Get(key);
            if (value == null)
            {
                return fallback;
            }
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "1", StringComparison.Ordinal)
                || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses with invariant culture. Unparseable or overflowing text uses the fallback:
        /// "1,000" gives the fallback, and " 42 " gives 42 because Get trims it.
        /// </summary>
        public int GetInt(string key, int fallback)
        {
            var value = Get(key);
            int parsed;
            return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)
                ? parsed : fallback;
        }
    }
}

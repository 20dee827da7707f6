/*
 * Defines the Inspector-editable attribution settings asset. It covers provider entries with their
 * event and parameter renames and free-form settings, event routes that choose providers by event
 * name, consent switches, outbox and retry limits, and diagnostic flags. All types except
 * AttributionConfig are plain serializable field holders, so Unity stores them inside the asset.
 * CreateRuntimeDefault builds an unsaved instance for code that has no asset. Validate checks
 * cross-field rules the Inspector cannot enforce and returns readable messages instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelteRex.Domain.Attribution
{
    /// <summary>
    /// A single free-form key/value pair for one provider; Validate does not look at these, so
    /// duplicate or blank keys are kept as entered.
    /// </summary>
    [Serializable]
    public sealed class AttributionSetting
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// One rename from an internal event name to the provider's name or token. Validate rejects a
    /// second mapping of the same trimmed internal name, compared case-sensitively, and any mapping
    /// whose provider side is blank.
    /// </summary>
    [Serializable]
    public sealed class AttributionEventMapping
    {
        public string internalEventName;
        public string providerEventName;
    }

    /// <summary>
    /// Parameter rename pair; Validate does not inspect these, so blank or repeated entries pass
    /// without a message.
    /// </summary>
    [Serializable]
    public sealed class AttributionParameterMapping
    {
        public string internalKey;
        public string providerKey;
    }

    /// <summary>
    /// Per-provider entry. providerName is the join key: Validate compares it, trimmed and ignoring
    /// case, against the other providers and against primaryProviderName.
    /// </summary>
    [Serializable]
    public sealed class AttributionProviderConfig
    {
        [Tooltip("Must match the adapter Name exactly. Routes reference this value.")]
        public string providerName;
        public bool enabled = true;
        [Tooltip("Higher priority providers are dispatched first.")]
        public int priority;
        public AttributionEnvironment environment = AttributionEnvironment.Production;
        [Tooltip("Purpose consent that must be Granted before this provider may start or receive events.")]
        public ConsentPurpose requiredConsent;
        [Tooltip("Capabilities the adapter must declare. A mismatch marks the provider as failed instead of faking support.")]
        public ProviderCapabilities requiredCapabilities;
        /// <summary>
        /// Validate reports any value below -1.
        /// </summary>
        [Tooltip("-1 keeps the global retry limit. 0 disables retries for this provider.")]
        public int maximumRetryAttempts = -1;
        [Tooltip("Internal event name -> provider event name / token.")]
        public List<AttributionEventMapping> eventMappings = new List<AttributionEventMapping>();
        [Tooltip("Optional parameter renames for this provider.")]
        public List<AttributionParameterMapping> parameterMappings = new List<AttributionParameterMapping>();
        [Tooltip("Adapter specific keys (ids, tokens, flags). Store real secrets outside source control.")]
        public List<AttributionSetting> settings = new List<AttributionSetting>();
    }

    /// <summary>
    /// Rule linking an event-name pattern to provider names. Validate skips disabled routes
    /// entirely, so a disabled route with an empty pattern or no providers produces no message, and
    /// listed provider names are not compared with the providers list.
    /// </summary>
    [Serializable]
    public sealed class AttributionEventRoute
    {
        [Tooltip("Event name pattern. Wildcard supports '*' (any run) and '?' (single char).")]
        public string eventPattern;
        public EventRouteMatchType matchType;
        [Tooltip("Higher priority rules are evaluated first.")]
        public int priority;
        public bool enabled = true;
        public List<string> providerNames = new List<string>();
    }

    /// <summary>
    /// The Min and Range attributes only clamp values typed in the Inspector; values set from code
    /// or read from a hand-edited asset arrive unclamped, which is why Validate re-checks some of
    /// them.
    /// </summary>
    [CreateAssetMenu(fileName = "SelvoroAttributionConfig", menuName = "Selvoro/Attribution Config")]
    public sealed class AttributionConfig : ScriptableObject
    {
        [Header("Providers and routing")]
        public List<AttributionProviderConfig> providers = new List<AttributionProviderConfig>();
        public List<AttributionEventRoute> eventRoutes = new List<AttributionEventRoute>();
        [Tooltip("Used only when no route matches the event.")]
        public bool defaultToAllEnabledProviders = true;
        [Tooltip("Providers used when no route matches and defaultToAllEnabledProviders is false.")]
        public List<string> defaultProviderNames = new List<string>();
        public EventRouteMergePolicy routeMergePolicy;
        [Tooltip("Provider used as the source of the game's primary attribution. Empty disables GetPrimaryAttributionAsync.")]
        public string primaryProviderName;

        [Header("Consent")]
        [Tooltip("Conservative default: an event whose purpose consent is Unknown is rejected, not stored.")]
        public ConsentUnknownPolicy unknownConsentPolicy;
        [Tooltip("When consent is revoked, outstanding deliveries are suppressed instead of delivered.")]
        public bool suppressPendingOnConsentRevoked = true;
        [Tooltip("When consent is revoked, pending events for that purpose are deleted from the outbox.")]
        public bool deletePendingOnConsentRevoked = false;

        [Header("Outbox limits")]
        [Min(1)] public int maximumStoredEvents = 2000;
        [Min(1)] public int maximumPendingEventsPerFlush = 100;
        [Min(0)] public int maximumEventNameLength = 80;
        [Min(0)] public int maximumParametersPerEvent = 50;
        [Min(0)] public int maximumParameterValueLength = 512;
        /// <summary>
        /// 2 * 1024 * 1024 is 2,097,152 bytes.
        /// </summary>
        [Min(1)] public int maximumOutboxBytes = 2 * 1024 * 1024;
        /// <summary>
        /// 24 * 7 is 168 hours, one week.
        /// </summary>
        [Min(1)] public int eventLifetimeHours = 24 * 7;
        [Tooltip("Delivered/terminal records are pruned after this many hours.")]
        [Min(1)] public int terminalRecordRetentionHours = 24;
        [Tooltip("Durable duplicate detection window for purchase idempotency keys.")]
        [Min(1)] public int idempotencyRetentionDays = 30;
        [Min(1)] public int maximumIdempotencyKeys = 5000;

        [Header("Dispatch")]
        [Min(1)] public int maximumRetryAttempts = 8;
        [Min(1)] public int retryBaseSeconds = 5;
        [Min(1)] public int retryMaximumSeconds = 3600;
        [Range(0f, 0.5f)] public float retryJitterRatio = 0.2f;
        [Min(1)] public int providerInitializationTimeoutSeconds = 20;
        [Tooltip("Maximum time a single adapter call may take before it counts as a retryable failure.")]
        [Min(1)] public int dispatchTimeoutSeconds = 20;
        [Tooltip("Main thread budget for one flush pass. Prevents a long SDK loop from stalling a frame.")]
        [Min(1)] public int flushBudgetMilliseconds = 8;
        [Tooltip("How often an idle hub retries pending deliveries even when nothing new arrives.")]
        [Min(10)] public int maintenanceIntervalSeconds = 300;

        [Header("Diagnostics")]
        public bool debugLogging;
        [Tooltip("Log event contents (names only, never parameter values). Keep disabled in release.")]
        public bool logEventNames = true;
        [Tooltip("Log provider routing decisions and adapter parameters. Very verbose.")]
        public bool logProviderPayloads = false;
        [Min(1)] public int diagnosticsHistorySize = 50;

        [Header("Bootstrap")]
        [Tooltip("When this asset sits in Resources/SelvoroAttributionConfig, create the hub automatically at launch. Consent still defaults to Unknown, so no SDK starts until the product grants it.")]
        public bool autoInitializeOnStartup;

        /// <summary>
        /// Builds a fresh in-memory instance through ScriptableObject.CreateInstance that is not
        /// saved as an asset; every scalar field keeps its declared default, and the provider,
        /// route and default-name lists start empty and non-null.
        /// </summary>
        public static AttributionConfig CreateRuntimeDefault()
        {
            AttributionConfig config = CreateInstance<AttributionConfig>();
            config.providers = new List<AttributionProviderConfig>();
            config.eventRoutes = new List<AttributionEventRoute>();
            config.defaultProviderNames = new List<string>();
            return config;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first; an empty list means no rule was
        /// broken. Nothing is corrected in place, and null entries in providers or eventRoutes are
        /// skipped without a message.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();
            // Trimmed names compared ignoring case, so "Alpha" and " alpha " count as duplicates;
            // the same set later backs the primaryProviderName check.
            HashSet<string> providerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (providers != null)
            {
                for (int index = 0; index < providers.Count; index++)
                {
                    AttributionProviderConfig provider = providers[index];
                    if (provider == null) continue;
                    if (string.IsNullOrWhiteSpace(provider.providerName))
                    {
                        errors.Add("providers[" + index + "] has no providerName.");
                        // A nameless provider is neither added to the set nor checked further, so
                        // its mappings and retry limit go unreported.
                        continue;
                    }

                    // A duplicate is reported but its mappings and retry limit are still checked.
                    if (!providerNames.Add(provider.providerName.Trim())) errors.Add("Duplicate provider name: " + provider.providerName);

                    if (provider.eventMappings != null)
                    {
                        // Ordinal comparison: "Purchase" and "purchase" are distinct internal
                        // names here, unlike provider names.
                        HashSet<string> mapped = new HashSet<string>(StringComparer.Ordinal);
                        for (int mappingIndex = 0; mappingIndex < provider.eventMappings.Count; mappingIndex++)
                        {
                            AttributionEventMapping mapping = provider.eventMappings[mappingIndex];
                            // Blank internal names are skipped silently, even when the provider
                            // side is filled in.
                            if (mapping == null || string.IsNullOrWhiteSpace(mapping.internalEventName)) continue;
                            if (!mapped.Add(mapping.internalEventName.Trim())) errors.Add("Provider " + provider.providerName + " maps event " + mapping.internalEventName + " more than once.");
                            if (string.IsNullOrWhiteSpace(mapping.providerEventName)) errors.Add("Provider " + provider.providerName + " has an empty mapping for " + mapping.internalEventName + ".");
                        }
                    }

                    if (provider.maximumRetryAttempts < -1) errors.Add("Provider " + provider.providerName + " has a negative retry limit.");
                }
            }

            if (eventRoutes != null)
            {
                for (int index = 0; index < eventRoutes.Count; index++)
                {
                    AttributionEventRoute route = eventRoutes[index];
                    if (route == null || !route.enabled) continue;
                    if (string.IsNullOrWhiteSpace(route.eventPattern))
                    {
                        errors.Add("eventRoutes[" + index + "] has an empty pattern.");
                        continue;
                    }

                    // Only Prefix routes are checked for '*'; other match types are not inspected
                    // for pattern syntax here.
                    if (route.matchType == EventRouteMatchType.Prefix && route.eventPattern.IndexOf('*') >= 0) errors.Add("eventRoutes[" + index + "] is a prefix route but contains '*'. Use Wildcard.");
                    if (route.providerNames == null || route.providerNames.Count == 0) errors.Add("eventRoutes[" + index + "] targets no providers.");
                }
            }

            // Passes when any non-null provider with a non-blank name matches after trimming,
            // ignoring case; the provider's enabled flag is not consulted, so a disabled provider
            // still satisfies it.
            if (!string.IsNullOrWhiteSpace(primaryProviderName) && !providerNames.Contains(primaryProviderName.Trim()))
            {
                errors.Add("primaryProviderName '" + primaryProviderName + "' is not a configured provider.");
            }

            // Re-checks limits the Inspector clamps, catching values that were set from code.
            if (maximumStoredEvents < 1) errors.Add("maximumStoredEvents must be >= 1.");
            if (maximumPendingEventsPerFlush < 1) errors.Add("maximumPendingEventsPerFlush must be >= 1.");
            if (eventLifetimeHours < 1) errors.Add("eventLifetimeHours must be >= 1.");
            if (dispatchTimeoutSeconds < 1) errors.Add("dispatchTimeoutSeconds must be >= 1.");
            if (maximumParametersPerEvent < 0) errors.Add("maximumParametersPerEvent must be >= 0.");
            return errors;
        }
    }
}

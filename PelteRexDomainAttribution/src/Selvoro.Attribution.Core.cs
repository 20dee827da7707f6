/*
 * Decides which attribution providers receive an event, and holds the result, status and
 * diagnostic records built around that decision. AttributionRouter.Resolve takes the provider
 * configs and an event name, applies the event routes from AttributionConfig (or the default
 * policy when no route matches), and returns a RoutingDecision with the selected names sorted by
 * provider priority plus the exclusions it found. AttributionRetryPolicy turns an attempt count
 * into a capped exponential delay with jitter, and ForProvider can derive a policy for one
 * provider. SelvoroAttributionConsentGate resolves consent from an explicit value, a decision
 * stored in PlayerPrefs, or a fallback set. AttributionDiagnostics keeps the latest routing
 * decisions in a fixed ring buffer that Record writes and Snapshot reads, newest first, under one
 * lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelteRex.Domain.Attribution
{
    /// <summary>
    /// Outcome of handling one tracking event, with values set once at construction; the three Is*
    /// flags are read from State.
    /// </summary>
    public sealed class TrackingReceipt
    {
        public TrackingReceiptState State { get; private set; }
        public string EventId { get; private set; }
        public string Message { get; private set; }
        public IReadOnlyList<string> Targets { get; private set; }

        public bool IsPersisted { get { return State == TrackingReceiptState.Persisted; } }
        public bool IsDuplicate { get { return State == TrackingReceiptState.Duplicate; } }
        public bool IsRejected { get { return State == TrackingReceiptState.Rejected; } }

        public TrackingReceipt(TrackingReceiptState state, string eventId, string message)
            : this(state, eventId, message, null)
        {
        }

        /// <summary>
        /// A null targets list becomes the shared empty array, so readers can use Targets.Count
        /// without a null check.
        /// </summary>
        public TrackingReceipt(TrackingReceiptState state, string eventId, string message, IReadOnlyList<string> targets)
        {
            State = state;
            EventId = eventId;
            Message = message;
            Targets = targets ?? NoTargets;
        }

        public override string ToString()
        {
            // Empty parts drop out along with their separator: state Persisted, id "e1", message
            // "ok" gives "Persisted [e1] ok", while an empty id and message give just "Persisted".
            return State + (string.IsNullOrEmpty(EventId) ? string.Empty : " [" + EventId + "]") +
                   (string.IsNullOrEmpty(Message) ? string.Empty : " " + Message);
        }

        static readonly string[] NoTargets = new string[0];
    }

    /// <summary>
    /// The constructor is private, so instances come only from the four factories; ErrorType is
    /// filled only by Retryable and Permanent, and IsAccepted is true only for AcceptedBySdk.
    /// </summary>
    public sealed class ProviderDispatchResult
    {
        public ProviderResultKind Kind { get; private set; }
        public string ErrorType { get; private set; }
        public string Message { get; private set; }

        public bool IsAccepted { get { return Kind == ProviderResultKind.AcceptedBySdk; } }

        private ProviderDispatchResult(ProviderResultKind kind, string errorType, string message)
        {
            Kind = kind; ErrorType = errorType; Message = message;
        }

        public static ProviderDispatchResult Accepted(string message = null)
        { return new ProviderDispatchResult(ProviderResultKind.AcceptedBySdk, null, message); }

        public static ProviderDispatchResult Retryable(string errorType, string message = null)
        { return new ProviderDispatchResult(ProviderResultKind.RetryableFailure, errorType, message); }

        public static ProviderDispatchResult Permanent(string errorType, string message = null)
        { return new ProviderDispatchResult(ProviderResultKind.PermanentFailure, errorType, message); }

        public static ProviderDispatchResult Unsupported(string message = null)
        { return new ProviderDispatchResult(ProviderResultKind.Unsupported, null, message); }
    }

    /// <summary>
    /// Per-provider status values fixed at construction; each nullable timestamp holds exactly what
    /// the caller passed, including null.
    /// </summary>
    public sealed class ProviderStatusSnapshot
    {
        public string Name { get; private set; }
        public ProviderState State { get; private set; }
        public ProviderCapabilities Capabilities { get; private set; }
        public string LastFailureType { get; private set; }
        public DateTime? LastInitializationUtc { get; private set; }
        public DateTime? LastSuccessfulDispatchUtc { get; private set; }
        public DateTime? LastFailureUtc { get; private set; }
        public int RetryCount { get; private set; }
        public int PendingDeliveries { get; private set; }
        public string LastMessage { get; private set; }

        public ProviderStatusSnapshot(string name, ProviderState state, ProviderCapabilities capabilities, string failureType,
            DateTime? initializedUtc, DateTime? lastSuccessUtc, DateTime? lastFailureUtc, int retryCount, int pendingDeliveries, string lastMessage)
        {
            Name = name; State = state; Capabilities = capabilities; LastFailureType = failureType;
            LastInitializationUtc = initializedUtc; LastSuccessfulDispatchUtc = lastSuccessUtc; LastFailureUtc = lastFailureUtc;
            RetryCount = retryCount; PendingDeliveries = pendingDeliveries; LastMessage = lastMessage;
        }
    }

    public sealed class AttributionStatusSnapshot
    {
        public AttributionSystemState State { get; private set; }
        public IReadOnlyList<ProviderStatusSnapshot> Providers { get; private set; }
        public int PendingEventCount { get; private set; }
        public int FailedEventCount { get; private set; }
        public int StoredRecordCount { get; private set; }
        public int QueueCapacity { get; private set; }
        public ConsentSettings Consent { get; private set; }

        public AttributionStatusSnapshot(AttributionSystemState state, IReadOnlyList<ProviderStatusSnapshot> providers,
            int pendingEventCount, int failedEventCount, int storedRecordCount, int queueCapacity, ConsentSettings consent)
        {
            // A null provider list becomes an empty array; a null consent becomes a new
            // ConsentSettings, otherwise the value from consent.Snapshot() is stored.
            State = state; Providers = providers ?? new ProviderStatusSnapshot[0];
            PendingEventCount = pendingEventCount; FailedEventCount = failedEventCount;
            StoredRecordCount = storedRecordCount; QueueCapacity = queueCapacity;
            Consent = consent == null ? new ConsentSettings() : consent.Snapshot();
        }
    }

    public sealed class AttributionStoreStats
    {
        public int StoredRecords;
        public int PendingRecords;
        public int FailedRecords;
        public int IdempotencyKeys;
        public long ApproximateBytes;

        /// <summary>
        /// One shared instance whose counts start at zero.
        /// </summary>
        public static readonly AttributionStoreStats Empty = new AttributionStoreStats();
    }

    public sealed class RoutingExclusion
    {
        public string ProviderName { get; private set; }
        public RoutingExclusionReason Reason { get; private set; }

        public RoutingExclusion(string providerName, RoutingExclusionReason reason)
        { ProviderName = providerName; Reason = reason; }

        /// <summary>
        /// Gives "name:reason", for example "X:Disabled".
        /// </summary>
        public override string ToString() { return ProviderName + ":" + Reason; }
    }

    public sealed class RoutingDecision
    {
        public string EventName { get; private set; }
        public IReadOnlyList<string> SelectedProviders { get; private set; }
        public IReadOnlyList<RoutingExclusion> Excluded { get; private set; }
        public int MatchedRouteCount { get; private set; }
        public bool UsedDefaultPolicy { get; private set; }

        public RoutingDecision(string eventName, IReadOnlyList<string> selected, IReadOnlyList<RoutingExclusion> excluded,
            int matchedRouteCount, bool usedDefaultPolicy)
        {
            EventName = eventName;
            // Null lists become empty arrays, so SelectedProviders and Excluded can be iterated
            // without null checks.
            SelectedProviders = selected ?? new string[0];
            Excluded = excluded ?? new RoutingExclusion[0];
            MatchedRouteCount = matchedRouteCount;
            UsedDefaultPolicy = usedDefaultPolicy;
        }
    }

    /// <summary>
    /// Every constructor argument is clamped: attempts to at least 0, base to at least 1 second,
    /// maximum to at least the base, jitter ratio into 0 to 0.5. For example (3, 0, -5, 0.9) yields
    /// 3 attempts, base 1, maximum 1 and ratio 0.5.
    /// </summary>
    public sealed class AttributionRetryPolicy
    {
        readonly int maximumAttempts;
        readonly int baseSeconds;
        readonly int maximumSeconds;
        readonly double jitterRatio;
        /// <summary>
        /// Shared System.Random, read only inside a lock on itself in GetDelay; ForProvider hands
        /// the same instance on unless another is given.
        /// </summary>
        readonly System.Random random;

        public AttributionRetryPolicy(int maximumAttempts, int baseSeconds, int maximumSeconds, double jitterRatio, System.Random random = null)
        {
            this.maximumAttempts = Math.Max(0, maximumAttempts);
            this.baseSeconds = Math.Max(1, baseSeconds);
            this.maximumSeconds = Math.Max(this.baseSeconds, maximumSeconds);
            this.jitterRatio = Math.Max(0.0, Math.Min(0.5, jitterRatio));
            this.random = random ?? new System.Random();
        }

        public int MaximumAttempts { get { return maximumAttempts; } }

        /// <summary>
        /// Passes while attemptCount is at most MaximumAttempts: with a maximum of 2, counts 0, 1
        /// and 2 pass and 3 fails.
        /// </summary>
        public bool CanRetry(int attemptCount) { return attemptCount <= maximumAttempts; }

        public TimeSpan GetDelay(int attemptCount)
        {
            // Attempts 0 and 1 both use exponent 0; the cap of 30 keeps Math.Pow from producing
            // huge values on large counts.
            int exponent = Math.Max(0, Math.Min(30, attemptCount - 1));
            // Doubles per attempt up to the cap: base 2, maximum 60 gives 16 seconds for attempt
            // 4, while attempt 7 computes 128 and is cut to 60.
            double deterministic = Math.Min(maximumSeconds, baseSeconds * Math.Pow(2.0, exponent));
            double jitterRange = deterministic * jitterRatio;
            double jitter;
            // Jitter is uniform between minus and plus the range; deterministic 16 with ratio 0.25
            // gives a range of 4, so the sum falls between 12 and 20.
            lock (random) { jitter = ((random.NextDouble() * 2.0) - 1.0) * jitterRange; }
            // The final clamp keeps the delay between 1 second and maximumSeconds, so once the cap
            // is reached jitter can only shorten the delay.
            return TimeSpan.FromSeconds(Math.Max(1.0, Math.Min(maximumSeconds, deterministic + jitter)));
        }

        public AttributionRetryPolicy ForProvider(AttributionProviderConfig provider, System.Random providerRandom = null)
        {
            // A null provider or a negative maximumRetryAttempts keeps this policy; otherwise only
            // the attempt limit changes, and the timing values and random source carry over.
            if (provider == null || provider.maximumRetryAttempts < 0) return this;
            return new AttributionRetryPolicy(provider.maximumRetryAttempts, baseSeconds, maximumSeconds, jitterRatio,
                providerRandom ?? random);
        }
    }

    public sealed class AttributionRouter
    {
        /// <summary>
        /// Carries the route's position in config.eventRoutes so the priority sort can break ties
        /// by configuration order.
        /// </summary>
        struct MatchedRoute
        {
            public readonly AttributionEventRoute Route;
            public readonly int ConfigurationIndex;

            public MatchedRoute(AttributionEventRoute route, int configurationIndex)
            { Route = route; ConfigurationIndex = configurationIndex; }
        }

        readonly AttributionConfig config;

        public AttributionRouter(AttributionConfig config)
        {
            this.config = config ?? throw new ArgumentNullException("config");
        }

        public RoutingDecision Resolve(string eventName, IEnumerable<AttributionProviderConfig> candidates)
        {
            List<AttributionProviderConfig> enabled = new List<AttributionProviderConfig>();
            // Provider lookup is keyed by trimmed name, case-insensitive, and is used by both
            // route and default-name resolution.
            Dictionary<string, AttributionProviderConfig> byName = new Dictionary<string, AttributionProviderConfig>(StringComparer.OrdinalIgnoreCase);
            List<RoutingExclusion> excluded = new List<RoutingExclusion>();

            if (candidates != null)
            {
                foreach (AttributionProviderConfig provider in candidates)
                {
                    // Entries that are null or have a blank name are skipped without any exclusion
                    // record.
                    if (provider == null || string.IsNullOrWhiteSpace(provider.providerName)) continue;
                    string name = provider.providerName.Trim();
                    // When two configs share a name, the first one wins and later ones are dropped
                    // silently.
                    if (byName.ContainsKey(name)) continue;
                    byName.Add(name, provider);
                    // Every disabled provider is listed as excluded here, whether or not a route
                    // names it; ApplyRule's later Disabled entry for the same name is deduplicated
                    // by AddExclusion.
                    if (provider.enabled) enabled.Add(provider);
                    else excluded.Add(new RoutingExclusion(name, RoutingExclusionReason.Disabled));
                }
            }

            // A null or empty event name selects no providers and evaluates no routes, but the
            // disabled exclusions found above are still returned.
            if (string.IsNullOrEmpty(eventName))
                return new RoutingDecision(eventName, new string[0], excluded, 0, false);

            List<MatchedRoute> matches = new List<MatchedRoute>();
            if (config.eventRoutes != null)
            {
                for (int i = 0; i < config.eventRoutes.Count; i++)
                {
                    AttributionEventRoute route = config.eventRoutes[i];
                    // Only non-null, enabled routes that match are kept; i is their index in the
                    // full list, skipped routes included.
                    if (route != null && route.enabled && Matches(route, eventName)) matches.Add(new MatchedRoute(route, i));
                }
            }

            List<string> selected = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The default policy applies only when no enabled route matched; a matched route that
            // resolves to no providers does not fall back to it.
            bool usedDefaultPolicy = matches.Count == 0;
            int matchedRouteCount = 0;

            if (usedDefaultPolicy)
            {
                // Both default sources can add names, and the seen set keeps each name once;
                // default names that are unknown or disabled are skipped with no exclusion entry,
                // unlike names listed in routes.
                if (config.defaultToAllEnabledProviders)
                    for (int i = 0; i < enabled.Count; i++) AddCandidate(selected, seen, enabled[i]);

                if (config.defaultProviderNames != null)
                {
                    for (int i = 0; i < config.defaultProviderNames.Count; i++)
                    {
                        string name = config.defaultProviderNames[i];
                        AttributionProviderConfig provider;
                        if (!string.IsNullOrWhiteSpace(name) && byName.TryGetValue(name.Trim(), out provider) && provider.enabled)
                            AddCandidate(selected, seen, provider);
                    }
                }
            }
            else
            {
                // Routes are sorted by descending route priority, with ties kept in configuration
                // order. Under any merge policy other than Additive, only the first
                // route after sorting is applied.
                matches.Sort(CompareMatchedRoutes);
                // Additive applies every matched route, and matchedRouteCount counts only routes
                // that added a new provider: routes [x, y] then [y] give count 1. Any other policy
                // applies only the top route, so the count is 0 or 1.
                if (config.routeMergePolicy == EventRouteMergePolicy.Additive)
                {
                    for (int i = 0; i < matches.Count; i++)
                        if (ApplyRule(selected, seen, byName, excluded, matches[i].Route)) matchedRouteCount++;
                }
                else if (ApplyRule(selected, seen, byName, excluded, matches[0].Route)) matchedRouteCount = 1;
            }

            // The final order ignores route order: it depends only on provider priority and name.
            SortByProviderPriority(selected, byName);
            return new RoutingDecision(eventName, selected, excluded, matchedRouteCount, usedDefaultPolicy);
        }

        public IReadOnlyList<string> ResolveProviders(string eventName, IEnumerable<AttributionProviderConfig> enabledProviders)
        { return Resolve(eventName, enabledProviders).SelectedProviders; }

        static int CompareMatchedRoutes(MatchedRoute left, MatchedRoute right)
        {
            // Comparing right to left puts higher priorities first.
            int byPriority = right.Route.priority.CompareTo(left.Route.priority);
            return byPriority == 0 ? left.ConfigurationIndex.CompareTo(right.ConfigurationIndex) : byPriority;
        }

        static bool ApplyRule(List<string> selected, HashSet<string> seen, Dictionary<string, AttributionProviderConfig> byName,
            List<RoutingExclusion> excluded, AttributionEventRoute route)
        {
            // A route with no provider names adds nothing and returns false, so it does not raise
            // matchedRouteCount.
            if (route.providerNames == null || route.providerNames.Count == 0) return false;
            bool changed = false;
            for (int i = 0; i < route.providerNames.Count; i++)
            {
                string raw = route.providerNames[i];
                if (string.IsNullOrWhiteSpace(raw)) continue;
                string name = raw.Trim();
                AttributionProviderConfig provider;
                // A name missing from the lookup is recorded as ProviderNotRegistered; the lookup
                // ignores case, so "Foo" finds a provider registered as "foo".
                if (!byName.TryGetValue(name, out provider))
                {
                    AddExclusion(excluded, name, RoutingExclusionReason.ProviderNotRegistered);
                    continue;
                }
                if (!provider.enabled)
                {
                    AddExclusion(excluded, name, RoutingExclusionReason.Disabled);
                    continue;
                }
                // changed becomes true only if at least one name was new to the selection.
                changed |= AddCandidate(selected, seen, provider);
            }
            return changed;
        }

        /// <summary>
        /// Deduplicates by case-insensitive name together with reason, so the same name can appear
        /// once per distinct reason.
        /// </summary>
        static void AddExclusion(List<RoutingExclusion> excluded, string name, RoutingExclusionReason reason)
        {
            for (int i = 0; i < excluded.Count; i++)
                if (string.Equals(excluded[i].ProviderName, name, StringComparison.OrdinalIgnoreCase) && excluded[i].Reason == reason) return;
            excluded.Add(new RoutingExclusion(name, reason));
        }

        static bool AddCandidate(List<string> selected, HashSet<string> seen, AttributionProviderConfig provider)
        {
            string name = provider.providerName.Trim();
            // Returns false when the name is already selected, which is how ApplyRule tells
            // whether a route contributed anything.
            if (!seen.Add(name)) return false;
            selected.Add(name);
            return true;
        }

        static void SortByProviderPriority(List<string> names, Dictionary<string, AttributionProviderConfig> byName)
        {
            // Sorts by provider priority, highest first, treating names missing from the lookup as
            // priority 0, then by ordinal name; priorities a=5, b=5, c=9 give c, a, b.
            names.Sort(delegate(string left, string right)
            {
                AttributionProviderConfig leftProvider, rightProvider;
                byName.TryGetValue(left, out leftProvider);
                byName.TryGetValue(right, out rightProvider);
                int leftPriority = leftProvider == null ? 0 : leftProvider.priority;
                int rightPriority = rightProvider == null ? 0 : rightProvider.priority;
                int compare = rightPriority.CompareTo(leftPriority);
                return compare == 0 ? string.CompareOrdinal(left, right) : compare;
            });
        }

        public static bool Matches(AttributionEventRoute route, string eventName)
        {
            // A null route, an empty pattern or an empty name never matches; Exact and Prefix
            // compare ordinally and so are case-sensitive, and an unrecognised match type matches
            // nothing.
            if (route == null || string.IsNullOrEmpty(route.eventPattern) || string.IsNullOrEmpty(eventName)) return false;
            switch (route.matchType)
            {
                case EventRouteMatchType.Exact:
                    return string.Equals(route.eventPattern, eventName, StringComparison.Ordinal);
                case EventRouteMatchType.Prefix:
                    return eventName.StartsWith(route.eventPattern, StringComparison.Ordinal);
                case EventRouteMatchType.Wildcard:
                    return WildcardMatch(route.eventPattern, eventName);
                default:
                    return false;
            }
        }

        // Greedy wildcard matching: supports '*' and '?' without regex allocation.
        public static bool WildcardMatch(string pattern, string value)
        {
            if (pattern == null || value == null) return false;
            // p and v walk the pattern and the value; starPattern is the last '*' seen, and
            // starValue is where in the value that star's current span ends.
            int p = 0, v = 0, starPattern = -1, starValue = -1;
            while (v < value.Length)
            {
                // '?' consumes exactly one character of any kind.
                if (p < pattern.Length && (pattern[p] == '?' || pattern[p] == value[v])) { p++; v++; continue; }
                // A '*' is recorded and first tried as matching nothing.
                if (p < pattern.Length && pattern[p] == '*') { starPattern = p++; starValue = v; continue; }
                // On a mismatch after a '*', it backtracks so the star takes one more character:
                // pattern "a*c" against "abbc" retries from b, then the second b, until c lines
                // up.
                if (starPattern >= 0) { p = starPattern + 1; v = ++starValue; continue; }
                return false;
            }
            while (p < pattern.Length && pattern[p] == '*') p++;
            // After the value is used up, only trailing '*' may remain in the pattern, so "ab*"
            // matches "ab" but "ab?" does not.
            return p == pattern.Length;
        }
    }

    public static class SelvoroAttributionConsentGate
    {
        /// <summary>
        /// PlayerPrefs key and the two values Resolve recognises; any other stored value resolves
        /// to Unknown().
        /// </summary>
        public const string DecisionKey = "selvoro.attribution.consent.v1";
        public const string GrantedValue = "granted";
        public const string DeniedValue = "denied";

        /// <summary>
        /// Fallback used by Resolve when no decision is stored: analytics and attribution granted,
        /// advertising and personalization Unknown.
        /// </summary>
        public static ConsentSettings LegacyParityConsent()
        {
            return new ConsentSettings
            {
                analytics = ConsentState.Granted,
                attribution = ConsentState.Granted,
                advertising = ConsentState.Unknown,
                personalization = ConsentState.Unknown
            };
        }

        public static ConsentSettings AllGranted()
        {
            return new ConsentSettings
            {
                analytics = ConsentState.Granted,
                attribution = ConsentState.Granted,
                advertising = ConsentState.Granted,
                personalization = ConsentState.Granted
            };
        }

        public static ConsentSettings AllDenied()
        {
            return new ConsentSettings
            {
                analytics = ConsentState.Denied,
                attribution = ConsentState.Denied,
                advertising = ConsentState.Denied,
                personalization = ConsentState.Denied
            };
        }

        public static ConsentSettings Unknown()
        {
            return new ConsentSettings();
        }

        /// <summary>
        /// Saves straight after writing so the decision survives a restart; Resolve then maps it to
        /// AllGranted or AllDenied.
        /// </summary>
        public static void SetDecision(bool granted)
        {
            PlayerPrefs.SetString(DecisionKey, granted ? GrantedValue : DeniedValue);
            PlayerPrefs.Save();
        }

        public static void ClearDecision()
        {
            PlayerPrefs.DeleteKey(DecisionKey);
            PlayerPrefs.Save();
        }

        public static bool HasStoredDecision()
        {
            return PlayerPrefs.HasKey(DecisionKey);
        }

        /// <summary>
        /// Precedence is explicit consent, then a stored decision, then LegacyParityConsent; after
        /// SetDecision(false), Resolve() returns AllDenied, but Resolve(x) still returns x's
        /// snapshot.
        /// </summary>
        public static ConsentSettings Resolve(ConsentSettings explicitConsent = null)
        {
            if (explicitConsent != null)
                return explicitConsent.Snapshot();

            if (PlayerPrefs.HasKey(DecisionKey))
            {
                string value = PlayerPrefs.GetString(DecisionKey, string.Empty);
                if (value == GrantedValue) return AllGranted();
                if (value == DeniedValue) return AllDenied();
                // A stored value that is neither granted nor denied gives Unknown() rather than
                // the legacy fallback.
                return Unknown();
            }

            return LegacyParityConsent();
        }
    }

    public sealed class AttributionDiagnosticEntry
    {
        public string EventId;
        public string EventName;
        public string CreatedAtUtc;
        /// <summary>
        /// Target and exclusion lists start empty, so Describe can read their Count even on entries
        /// built without a decision.
        /// </summary>
        public IReadOnlyList<string> Targets = new string[0];
        public IReadOnlyList<RoutingExclusion> Excluded = new RoutingExclusion[0];
        public bool UsedDefaultPolicy;
        public string ConsentSummary;
    }

    /// <summary>
    /// Fixed-size ring of recent entries: nextIndex is the slot written next and count grows up to
    /// Capacity; gate guards all three.
    /// </summary>
    public sealed class AttributionDiagnostics
    {
        readonly AttributionDiagnosticEntry[] entries;
        int nextIndex;
        int count;
        readonly object gate = new object();

        public AttributionDiagnostics(int historySize)
        {
            // A history size of zero or less still yields one slot.
            entries = new AttributionDiagnosticEntry[Math.Max(1, historySize)];
        }

        public int Capacity { get { return entries.Length; } }

        public void Record(TrackingEvent trackingEvent, RoutingDecision decision, ConsentSettings consent)
        {
            if (trackingEvent == null) return;
            // The entry is built outside the lock; a null decision records empty lists and no
            // default policy, and a null consent leaves ConsentSummary null.
            AttributionDiagnosticEntry entry = new AttributionDiagnosticEntry
            {
                EventId = trackingEvent.eventId,
                EventName = trackingEvent.eventName,
                CreatedAtUtc = trackingEvent.createdAtUtc,
                Targets = decision == null ? new string[0] : decision.SelectedProviders,
                Excluded = decision == null ? new RoutingExclusion[0] : decision.Excluded,
                UsedDefaultPolicy = decision != null && decision.UsedDefaultPolicy,
                ConsentSummary = consent == null ? null : consent.ToString()
            };
            lock (gate)
            {
                // Once full, each write overwrites the oldest slot: with capacity 3, the fourth
                // record lands in slot 0 and nextIndex moves to 1.
                entries[nextIndex] = entry;
                nextIndex = (nextIndex + 1) % entries.Length;
                if (count < entries.Length) count++;
            }
        }

        public List<AttributionDiagnosticEntry> Snapshot()
        {
            lock (gate)
            {
                List<AttributionDiagnosticEntry> result = new List<AttributionDiagnosticEntry>(count);
                for (int recent = 1; recent <= count; recent++)
                {
                    // Walks back from the newest; adding twice the length keeps the index
                    // non-negative. With capacity 3, nextIndex 1 and count 3, it reads slots 0, 2,
                    // 1.
                    int index = (nextIndex - recent + entries.Length * 2) % entries.Length;
                    if (entries[index] != null) result.Add(entries[index]);
                }
                return result;
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                // Clearing the array also drops the references to old entries, not just the
                // counters.
                Array.Clear(entries, 0, entries.Length);
                nextIndex = count = 0;
            }
        }

        public string Describe(int maximumEntries = 10)
        {
            // Works on a locked snapshot, so each line is newest first and Record can keep writing
            // while the text is built.
            List<AttributionDiagnosticEntry> snapshot = Snapshot();
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // A negative maximum prints nothing; the result has one line per entry, such as "name
            // [id] -> A,B | excluded: C:Disabled | default-policy".
            int count = Math.Min(Math.Max(0, maximumEntries), snapshot.Count);
            for (int i = 0; i < count; i++)
            {
                AttributionDiagnosticEntry entry = snapshot[i];
                builder.Append(entry.EventName).Append(" [").Append(entry.EventId).Append("] -> ");
                if (entry.Targets.Count == 0) builder.Append("(no target)");
                else builder.Append(string.Join(",", entry.Targets));
                if (entry.Excluded.Count > 0)
                {
                    builder.Append(" | excluded: ");
                    for (int j = 0; j < entry.Excluded.Count; j++) { if (j > 0) builder.Append(';'); builder.Append(entry.Excluded[j]); }
                }
                if (entry.UsedDefaultPolicy) builder.Append(" | default-policy");
                builder.AppendLine();
            }
            return builder.ToString();
        }
    }
}

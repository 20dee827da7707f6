/*
 * Exposes a process-wide static facade over one SelvoroAttributionManager hub, guarded by a single
 * lock. InitializeAsync creates the hub on its first call. The other methods read the current hub
 * under the lock and then delegate to it outside the lock. Without a hub, most of them return a
 * fixed fallback instead. Consent and user-id calls made before any hub exists are buffered in
 * static fields; InitializeAsync later replays the buffered user id and falls back to the buffered
 * consent when it is passed none. ShutdownAsync detaches the hub, so a later InitializeAsync
 * builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    /// <summary>
    /// Global static API, backed by one composition-root hub per process. Any early consent/user-id information is retained until the configured bootstrap can create the hub, so launch order cannot silently lose those facts.
    /// </summary>
    public static class SelvoroTracker
    {
        /// <summary>
        /// Guards manager, earlyConsent and earlyUserId; every read or write of those three fields
        /// happens inside a lock on this object.
        /// </summary>
        private static readonly object gate = new object();
        /// <summary>
        /// The single hub; null before the first InitializeAsync and again after ShutdownAsync
        /// detaches it.
        /// </summary>
        private static SelvoroAttributionManager manager;
        /// <summary>
        /// Latest consent passed to SetConsent while no hub existed; InitializeAsync uses it when
        /// its own consent argument is null, and it is not cleared once consumed.
        /// </summary>
        private static ConsentSettings earlyConsent;
        /// <summary>
        /// Trimmed user id buffered by SetUserId while no hub existed, or null after ClearUserId or
        /// a blank id; pushed onto a hub created later by InitializeAsync.
        /// </summary>
        private static string earlyUserId;

        public static bool IsInitialized { get { lock (gate) return manager != null; } }

        /// <summary>
        /// The first call, or the first after ShutdownAsync, builds the hub from config, providers,
        /// store, dispatcher and logger. Later calls ignore those arguments but still run the
        /// existing hub's InitializeAsync with their consent and return its status snapshot. A null
        /// config throws even when a hub already exists.
        /// </summary>
        public static async Task<AttributionStatusSnapshot> InitializeAsync(
            AttributionConfig config,
            IEnumerable<IAttributionProvider> providers,
            ConsentSettings consent = null,
            IAttributionEventStore store = null,
            IAttributionDispatcher dispatcher = null,
            IAttributionLogger logger = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (config == null) throw new ArgumentNullException("config");
            SelvoroAttributionManager current;
            ConsentSettings effectiveConsent;
            SelvoroAttributionManager created;
            string pendingUserId;
            lock (gate)
            {
                // Primitive callers may share the hub, but they cannot perform a hidden reconfiguration. Ownership remains with the first configured composition root.
                created = null;
                if (manager == null) created = manager = new SelvoroAttributionManager(config, providers, store, dispatcher, logger);
                current = manager;
                // An explicit consent argument wins; otherwise the settings buffered by an earlier
                // SetConsent are used, and with neither the hub receives null.
                effectiveConsent = consent ?? earlyConsent;
                pendingUserId = earlyUserId;
            }
            // The buffered user id is pushed before initialization when this call created the hub
            // and that hub is still installed; a caller that merely reuses an existing hub skips
            // this step. Both awaits run outside the lock, because a C# lock block cannot contain
            // an await.
            if (CreatedByThisCall(created, current) && !string.IsNullOrEmpty(pendingUserId))
                await current.SetUserId(pendingUserId, cancellationToken).ConfigureAwait(false);
            return await current.InitializeAsync(effectiveConsent, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Compares by reference against the field read under the lock, so the answer reflects
        /// whether ShutdownAsync has cleared or replaced the hub since this call created it.
        /// </summary>
        private static bool CreatedByThisCall(SelvoroAttributionManager created, SelvoroAttributionManager current)
        {
            lock (gate) return ReferenceEquals(created, manager);
        }

        /// <summary>
        /// Without a hub the call resolves at once to a NotInitialized receipt instead of throwing,
        /// so the caller can see that the event was not accepted.
        /// </summary>
        public static Task<TrackingReceipt> TrackEvent(
            string eventName,
            IDictionary<string, object> parameters = null,
            string idempotencyKey = null,
            ConsentPurpose purpose = ConsentPurpose.Analytics,
            TrackingPriority priority = TrackingPriority.Normal,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null
                ? Task.FromResult(NotInitialized())
                : current.TrackEvent(eventName, parameters, idempotencyKey, purpose, priority, cancellationToken);
        }

        /// <summary>
        /// Preferred typed parameter surface; values are converted to boxed values only at this dictionary-backward-compatible boundary.
        /// </summary>
        public static Task<TrackingReceipt> TrackEvent(
            string eventName,
            TrackingParameters parameters,
            string idempotencyKey = null,
            ConsentPurpose purpose = ConsentPurpose.Analytics,
            TrackingPriority priority = TrackingPriority.Normal,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            // The hub check comes before conversion, so no boxing work is done when tracking is
            // not initialized.
            if (current == null) return Task.FromResult(NotInitialized());
            // A null parameters object is forwarded as a null dictionary; otherwise the typed
            // values are flattened into an ordinal-keyed dictionary and passed to the same hub
            // method the dictionary overload uses.
            IDictionary<string, object> boxed = null;
            if (parameters != null)
            {
                // Capacity is only presized from parameters.Count; the loop is bounded by the
                // length of the list that Snapshot() returns.
                boxed = new Dictionary<string, object>(parameters.Count, StringComparer.Ordinal);
                IReadOnlyList<TrackingParameter> snapshot = parameters.Snapshot();
                for (int i = 0; i < snapshot.Count; i++)
                {
                    TrackingParameter parameter = snapshot[i];
                    // Indexer assignment means a repeated key keeps its last value instead of
                    // throwing, e.g. keys a, b, a leave two entries with the second a's value;
                    // with ordinal comparison, "A" and "a" stay distinct.
                    boxed[parameter.key] = parameter.ToObject();
                }
            }
            return current.TrackEvent(eventName, boxed, idempotencyKey, purpose, priority, cancellationToken);
        }

        public static Task<TrackingReceipt> TrackPurchase(PurchaseEvent purchase, CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? Task.FromResult(NotInitialized()) : current.TrackPurchase(purchase, cancellationToken);
        }

        public static Task<TrackingReceipt> TrackAdRevenue(AdRevenueEvent adRevenue, CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? Task.FromResult(NotInitialized()) : current.TrackAdRevenue(adRevenue, cancellationToken);
        }

        /// <summary>
        /// With no hub the id is trimmed and buffered, and a null or whitespace id clears the
        /// buffer, e.g. " u42 " is stored as "u42". With a hub, the untrimmed id goes straight to
        /// it and the buffer is left untouched.
        /// </summary>
        public static Task SetUserId(string userId, CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current;
            lock (gate) { current = manager; if (current == null) earlyUserId = string.IsNullOrWhiteSpace(userId) ? null : userId.Trim(); }
            return current != null ? current.SetUserId(userId, cancellationToken) : Task.CompletedTask;
        }

        /// <summary>
        /// Before a hub exists this only drops the buffered id; afterwards it delegates to the hub
        /// and leaves the buffer alone.
        /// </summary>
        public static Task ClearUserId(CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current;
            lock (gate) { current = manager; if (current == null) earlyUserId = null; }
            return current != null ? current.ClearUserId(cancellationToken) : Task.CompletedTask;
        }

        /// <summary>
        /// Null settings throw whether or not a hub exists. Before a hub exists, only the latest
        /// call is kept, as the value settings.Snapshot() returns, and the returned task is already
        /// complete.
        /// </summary>
        public static Task SetConsent(ConsentSettings settings, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (settings == null) throw new ArgumentNullException("settings");
            SelvoroAttributionManager current;
            lock (gate) { current = manager; if (current == null) earlyConsent = settings.Snapshot(); }
            return current != null ? current.SetConsent(settings, cancellationToken) : Task.CompletedTask;
        }

        public static Task FlushAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? Task.CompletedTask : current.FlushAsync(cancellationToken);
        }

        /// <summary>
        /// Without a hub this resolves to null rather than to an empty attribution object.
        /// </summary>
        public static Task<AttributionData> GetPrimaryAttributionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? Task.FromResult<AttributionData>(null) : current.GetPrimaryAttributionAsync(cancellationToken);
        }

        /// <summary>
        /// Without a hub a fresh empty list is returned on each call, so callers always get a
        /// non-null collection.
        /// </summary>
        public static Task<IReadOnlyList<AttributionData>> GetAllAttributionDataAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? Task.FromResult<IReadOnlyList<AttributionData>>(new List<AttributionData>()) : current.GetAllAttributionDataAsync(cancellationToken);
        }

        public static Task<AttributionStatusSnapshot> GetStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            // Without a hub the snapshot reports Uninitialized with an empty provider array and
            // zero counters, built fresh per call; GetStatus below returns the same fallback
            // synchronously.
            return current == null
                ? Task.FromResult(new AttributionStatusSnapshot(AttributionSystemState.Uninitialized, new ProviderStatusSnapshot[0], 0, 0, 0, 0, null))
                : current.GetStatusAsync(cancellationToken);
        }

        public static AttributionStatusSnapshot GetStatus()
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? new AttributionStatusSnapshot(AttributionSystemState.Uninitialized, new ProviderStatusSnapshot[0], 0, 0, 0, 0, null) : current.GetStatus();
        }

        public static IReadOnlyList<AttributionDiagnosticEntry> GetRecentDiagnostics()
        {
            SelvoroAttributionManager current = CurrentOrNull();
            IReadOnlyList<AttributionDiagnosticEntry> empty = new AttributionDiagnosticEntry[0];
            return current == null ? empty : current.GetRecentDiagnostics();
        }

        public static string DescribeProviders()
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? "Attribution hub is not initialized." : current.DescribeProviders();
        }

        /// <summary>
        /// Without a hub the retry request is dropped and the task completes immediately.
        /// </summary>
        public static Task RetryProvider(string providerName, CancellationToken cancellationToken = default(CancellationToken))
        {
            SelvoroAttributionManager current = CurrentOrNull();
            return current == null ? Task.CompletedTask : current.RetryProvider(providerName, cancellationToken);
        }

        /// <summary>
        /// The hub is detached inside the lock before its shutdown is awaited, so calls arriving
        /// during shutdown already see no hub and fall back or buffer. A second concurrent
        /// ShutdownAsync finds null and returns at once. Buffered consent and user id are kept.
        /// </summary>
        public static async Task ShutdownAsync()
        {
            SelvoroAttributionManager current;
            lock (gate)
            {
                current = manager; manager = null;
            }
            if (current != null) await current.ShutdownAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Only the read is locked; callers use the returned hub after the lock is released, so a
        /// call can still reach a hub that ShutdownAsync has just detached.
        /// </summary>
        private static SelvoroAttributionManager CurrentOrNull() { lock (gate) return manager; }

        private static TrackingReceipt NotInitialized()
        {
            return new TrackingReceipt(TrackingReceiptState.NotInitialized, null, "Attribution Hub is not initialized. Call SelvoroTracker.InitializeAsync from the first scene bootstrap before tracking events; the receipt is returned so the caller can react instead of losing the event silently.");
        }
    }
}

/*
 * Keeps attribution records in an in-memory list for tests, implementing the event-store contract.
 * SaveAsync rejects events already present by event id or by an unexpired idempotency key, and
 * purges expired events. When the list is full, it evicts one terminal record before appending the
 * record's snapshot. GetPendingAsync first turns deliveries left in Dispatching back into
 * RetryPending, so interrupted work is offered again, and UpdateDeliveryAsync writes results onto
 * the stored delivery entries. The record list and key table are only touched under one shared
 * lock; the helpers ending in Unlocked expect the caller to hold it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution.Testing
{
    /// <summary>
    /// Thread-safe in-memory event store for tests, with duplicate detection by event id and idempotency key, capacity limits and a commit counter. Callers receive copies rather than the stored records.
    /// </summary>
    public sealed class InMemoryAttributionEventStore : IAttributionEventStore
    {
        private readonly object gate = new object();
        /// <summary>
        /// Records in insertion order; eviction and pending scans walk it from the front, so older
        /// records are found first.
        /// </summary>
        private readonly List<AttributionRecord> records = new List<AttributionRecord>();
        /// <summary>
        /// Maps an idempotency key to its expiry in Unix milliseconds; entries survive removal of
        /// the records they came from and keep blocking duplicates until that time.
        /// </summary>
        private readonly Dictionary<string, long> idempotencyKeys = new Dictionary<string, long>(StringComparer.Ordinal);
        private readonly int maximumRecords;
        private readonly int maximumIdempotencyKeys;
        private readonly long idempotencyRetentionMilliseconds;

        /// <summary>
        /// Each limit is clamped to at least 1, so zero or negative arguments still give a usable
        /// store. Retention converts days to milliseconds via ticks: the default 30 days gives 30 ×
        /// 86,400,000 = 2,592,000,000 ms.
        /// </summary>
        public InMemoryAttributionEventStore(int maximumRecords = 2000, int maximumIdempotencyKeys = 5000, int idempotencyRetentionDays = 30)
        {
            this.maximumRecords = Math.Max(1, maximumRecords);
            this.maximumIdempotencyKeys = Math.Max(1, maximumIdempotencyKeys);
            idempotencyRetentionMilliseconds = TimeSpan.FromDays(Math.Max(1, idempotencyRetentionDays)).Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Counts CommitAsync calls; commits persist nothing in this store, so the count is the
        /// only observable effect of a commit.
        /// </summary>
        public int CommitCount { get; private set; }

        /// <summary>
        /// Cancellation is checked first. A null record, a null event or a blank event id comes
        /// back as CapacityExceeded before the lock is taken.
        /// </summary>
        public Task<EventStoreSaveResult> SaveAsync(AttributionRecord record, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (record == null || record.trackingEvent == null || string.IsNullOrWhiteSpace(record.trackingEvent.eventId))
                return Task.FromResult(EventStoreSaveResult.CapacityExceeded);
            lock (gate)
            {
                long now = Now();
                // The duplicate check runs before expired records are purged, so an expired record
                // still in the list makes a resave of the same event id report Duplicate.
                if (ContainsUnlocked(record.trackingEvent.eventId, record.trackingEvent.idempotencyKey))
                    return Task.FromResult(EventStoreSaveResult.Duplicate);
                RemoveExpiredUnlocked(now);
                // Expired records were purged just above, so they free space first. If the list is
                // still full, one terminal record is evicted; when none exists, the save is
                // refused.
                if (records.Count >= maximumRecords && !EvictTerminalUnlocked())
                    return Task.FromResult(EventStoreSaveResult.CapacityExceeded); // Active records are not discarded merely to make room for new work.
                records.Add(record.Snapshot());
                if (!string.IsNullOrWhiteSpace(record.trackingEvent.idempotencyKey))
                {
                    // Reaching the key limit empties the whole table rather than dropping one
                    // entry. After that, earlier keys block duplicates only while their records
                    // remain in the list.
                    if (idempotencyKeys.Count >= maximumIdempotencyKeys) idempotencyKeys.Clear();
                    // Expiry is the save time plus retention, e.g. saved at 1,000 ms with the
                    // default retention expires at 2,592,001,000 ms.
                    idempotencyKeys[record.trackingEvent.idempotencyKey] = now + idempotencyRetentionMilliseconds;
                }
                return Task.FromResult(EventStoreSaveResult.Saved);
            }
        }

        /// <summary>
        /// A limit of zero or less yields an empty list. Otherwise, snapshots are returned in
        /// insertion order for records that have at least one Pending, Dispatching or RetryPending
        /// delivery.
        /// </summary>
        public Task<IReadOnlyList<AttributionRecord>> GetPendingAsync(int limit, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                // Any delivery still marked Dispatching is moved to RetryPending with error type
                // Interrupted. Each read of pending work therefore requeues deliveries that were
                // mid-dispatch.
                NormalizeInterruptedUnlocked();
                RemoveExpiredUnlocked(Now());
                List<AttributionRecord> result = new List<AttributionRecord>();
                for (int i = 0; i < records.Count && result.Count < Math.Max(0, limit); i++)
                    if (HasPending(records[i])) result.Add(records[i].Snapshot());
                return Task.FromResult<IReadOnlyList<AttributionRecord>>(result);
            }
        }

        /// <summary>
        /// Copies state, attempt count, next-attempt time, error type and timestamp onto the stored
        /// entry in place, leaving its provider name as stored. Returns false when the event or
        /// that provider's delivery entry is not found, e.g. after the record was pruned.
        /// </summary>
        public Task<bool> UpdateDeliveryAsync(string eventId, string providerName, ProviderDeliveryRecord delivery, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                AttributionRecord record = FindUnlocked(eventId);
                ProviderDeliveryRecord target = record == null ? null : record.FindDelivery(providerName);
                if (target == null) return Task.FromResult(false);
                target.state = delivery.state; target.attemptCount = delivery.attemptCount; target.nextAttemptUnixMilliseconds = delivery.nextAttemptUnixMilliseconds;
                target.lastErrorType = delivery.lastErrorType; target.lastUpdatedAtUtc = delivery.lastUpdatedAtUtc;
                return Task.FromResult(true);
            }
        }

        public Task CommitAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested(); lock (gate) CommitCount++; return Task.CompletedTask;
        }

        public Task<int> RemoveExpiredAsync(long nowUnixMilliseconds, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested(); lock (gate) return Task.FromResult(RemoveExpiredUnlocked(nowUnixMilliseconds));
        }

        /// <summary>
        /// Removes whole records whose event has this purpose, whatever their delivery states, and
        /// returns how many were dropped; their idempotency keys stay in the table.
        /// </summary>
        public Task<int> SuppressForPurposeAsync(ConsentPurpose purpose, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                int before = records.Count;
                records.RemoveAll(delegate(AttributionRecord record) { return record != null && record.trackingEvent != null && record.trackingEvent.purpose == purpose; });
                return Task.FromResult(before - records.Count);
            }
        }

        /// <summary>
        /// Provider names match case-insensitively. Only deliveries still Pending, RetryPending or
        /// Dispatching become Suppressed, with next attempt cleared to 0 and an ISO 8601 round-trip
        /// UTC timestamp; other states are kept. Returns the number of deliveries changed, not
        /// records.
        /// </summary>
        public Task<int> SuppressForProviderAsync(string providerName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                int suppressed = 0;
                string now = DateTime.UtcNow.ToString("o");
                for (int i = 0; i < records.Count; i++)
                {
                    List<ProviderDeliveryRecord> deliveries = records[i].deliveries;
                    if (deliveries == null) continue;
                    for (int j = 0; j < deliveries.Count; j++)
                    {
                        ProviderDeliveryRecord delivery = deliveries[j];
                        if (!string.Equals(delivery.providerName, providerName, StringComparison.OrdinalIgnoreCase) || (delivery.state != ProviderDeliveryState.Pending && delivery.state != ProviderDeliveryState.RetryPending && delivery.state != ProviderDeliveryState.Dispatching)) continue;
                        delivery.state = ProviderDeliveryState.Suppressed; delivery.nextAttemptUnixMilliseconds = 0; delivery.lastUpdatedAtUtc = now; suppressed++;
                    }
                }
                return Task.FromResult(suppressed);
            }
        }

        public Task<bool> ContainsAsync(string eventId, string idempotencyKey, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested(); lock (gate) return Task.FromResult(ContainsUnlocked(eventId, idempotencyKey));
        }

        /// <summary>
        /// Unlike GetPendingAsync, this does not purge expired records first, so it can count
        /// records that a following GetPendingAsync would remove.
        /// </summary>
        public Task<int> CountPendingAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                int pending = 0;
                for (int i = 0; i < records.Count; i++) if (HasPending(records[i])) pending++;
                return Task.FromResult(pending);
            }
        }

        /// <summary>
        /// Each record lands in at most one bucket: any pending delivery makes it pending even if
        /// another delivery failed permanently, e.g. deliveries Pending and FailedPermanent give
        /// PendingRecords 1, FailedRecords 0.
        /// </summary>
        public Task<AttributionStoreStats> GetStatsAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                AttributionStoreStats stats = new AttributionStoreStats { StoredRecords = records.Count, IdempotencyKeys = idempotencyKeys.Count };
                for (int i = 0; i < records.Count; i++)
                {
                    if (HasPending(records[i])) stats.PendingRecords++;
                    else if (HasFailed(records[i])) stats.FailedRecords++;
                }
                return Task.FromResult(stats);
            }
        }

        public Task<int> PruneAsync(long nowUnixMilliseconds, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                int removed = 0;
                // Scans backwards so RemoveAt does not shift indices that are still to be visited;
                // every terminal record is dropped, regardless of age.
                for (int i = records.Count - 1; i >= 0; i--) if (records[i].IsTerminal()) { records.RemoveAt(i); removed++; }
                return Task.FromResult(removed);
            }
        }

        /// <summary>Test seam for setting a precise provider state.</summary>
        public void ForceDeliveryState(string eventId, string providerName, ProviderDeliveryState state)
        {
            // An unknown event or provider is silently ignored; only the state changes, and
            // attempt count and timestamps are left untouched.
            lock (gate) { AttributionRecord record = FindUnlocked(eventId); ProviderDeliveryRecord delivery = record == null ? null : record.FindDelivery(providerName); if (delivery != null) delivery.state = state; }
        }

        /// <summary>Test seam for advancing retry time without waiting wall-clock during a unit test.</summary>
        public void ForceDeliveryDue(string eventId, string providerName)
        {
            // Zero precedes every real Unix-millisecond time, so the delivery counts as due at any
            // later check; unknown ids are ignored.
            lock (gate) { AttributionRecord record = FindUnlocked(eventId); ProviderDeliveryRecord delivery = record == null ? null : record.FindDelivery(providerName); if (delivery != null) delivery.nextAttemptUnixMilliseconds = 0; }
        }

        public ProviderDeliveryRecord GetDelivery(string eventId, string providerName)
        {
            // Builds a new object field by field, so tests can inspect it without holding the lock
            // or changing the store; returns null when either id is not found.
            lock (gate) { AttributionRecord record = FindUnlocked(eventId); ProviderDeliveryRecord delivery = record == null ? null : record.FindDelivery(providerName); return delivery == null ? null : new ProviderDeliveryRecord { providerName = delivery.providerName, state = delivery.state, attemptCount = delivery.attemptCount, nextAttemptUnixMilliseconds = delivery.nextAttemptUnixMilliseconds, lastErrorType = delivery.lastErrorType, lastUpdatedAtUtc = delivery.lastUpdatedAtUtc }; }
        }

        /// <summary>
        /// Counts every stored record, whether terminal or still pending.
        /// </summary>
        public int RecordCount { get { lock (gate) return records.Count; } }

        /// <summary>
        /// A stored record matches on event id alone, or on the idempotency key when one is given.
        /// Failing that, a non-blank key still counts while its table entry has not expired, which
        /// covers records already removed or pruned.
        /// </summary>
        private bool ContainsUnlocked(string eventId, string idempotencyKey)
        {
            for (int i = 0; i < records.Count; i++)
            {
                TrackingEvent trackingEvent = records[i].trackingEvent; if (trackingEvent == null) continue;
                if (string.Equals(trackingEvent.eventId, eventId, StringComparison.Ordinal)) return true;
                if (!string.IsNullOrWhiteSpace(idempotencyKey) && string.Equals(trackingEvent.idempotencyKey, idempotencyKey, StringComparison.Ordinal)) return true;
            }
            if (string.IsNullOrWhiteSpace(idempotencyKey)) return false;
            long expiresAt;
            return idempotencyKeys.TryGetValue(idempotencyKey, out expiresAt) && expiresAt > Now();
        }

        private AttributionRecord FindUnlocked(string eventId)
        {
            // Returns the first record whose event id matches ordinally, or null; records with a
            // null event are skipped.
            for (int i = 0; i < records.Count; i++) if (records[i].trackingEvent != null && string.Equals(records[i].trackingEvent.eventId, eventId, StringComparison.Ordinal)) return records[i];
            return null;
        }

        /// <summary>
        /// Removes records whose event is missing or has expired; idempotency entries are kept and checked against their own expiry.
        /// </summary>
        private int RemoveExpiredUnlocked(long now)
        {
            int removed = 0;
            for (int i = records.Count - 1; i >= 0; i--)
            {
                TrackingEvent trackingEvent = records[i].trackingEvent;
                // An expiry of zero or less means the event never expires; a positive expiry
                // removes the record once it is at or before now, e.g. expiry 1000 with now 1000
                // is removed.
                if (trackingEvent == null || (trackingEvent.expiresAtUnixMilliseconds > 0 && trackingEvent.expiresAtUnixMilliseconds <= now)) { records.RemoveAt(i); removed++; }
            }
            return removed;
        }

        private bool EvictTerminalUnlocked()
        {
            // Evicts only the first terminal record in insertion order, freeing exactly one slot
            // per call.
            for (int i = 0; i < records.Count; i++) if (records[i].IsTerminal()) { records.RemoveAt(i); return true; }
            return false;
        }

        private bool NormalizeInterruptedUnlocked()
        {
            bool changed = false;
            for (int i = 0; i < records.Count; i++)
            {
                List<ProviderDeliveryRecord> deliveries = records[i].deliveries;
                if (deliveries == null) continue;
                for (int j = 0; j < deliveries.Count; j++) if (deliveries[j].state == ProviderDeliveryState.Dispatching) { deliveries[j].state = ProviderDeliveryState.RetryPending; deliveries[j].lastErrorType = "Interrupted"; changed = true; }
            }
            return changed;
        }

        /// <summary>
        /// A record is pending if any single delivery is Pending, Dispatching or RetryPending; a
        /// null record or delivery list is not pending.
        /// </summary>
        private static bool HasPending(AttributionRecord record)
        {
            if (record == null || record.deliveries == null) return false;
            for (int i = 0; i < record.deliveries.Count; i++) { ProviderDeliveryState state = record.deliveries[i].state; if (state == ProviderDeliveryState.Pending || state == ProviderDeliveryState.Dispatching || state == ProviderDeliveryState.RetryPending) return true; }
            return false;
        }

        private static bool HasFailed(AttributionRecord record)
        {
            if (record == null || record.deliveries == null) return false;
            for (int i = 0; i < record.deliveries.Count; i++) if (record.deliveries[i].state == ProviderDeliveryState.FailedPermanent) return true;
            return false;
        }

        /// <summary>
        /// Wall-clock UTC in Unix milliseconds; event expiry and idempotency expiry in this store
        /// both follow real time.
        /// </summary>
        private static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }
}

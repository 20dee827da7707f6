/*
 * Keeps a bounded outbox of attribution records on disk as one JSON envelope that also holds
 * idempotency keys with expiry times. The envelope is read lazily on first use, from the main file
 * or else its backup, and then lives in memory. Each public async method waits on a single-permit
 * semaphore before touching that cached state, changes it, and usually writes the whole envelope
 * back right away. UpdateDeliveryAsync only marks the state dirty, so its changes reach disk at
 * the next CommitAsync or other persisting call. Every write goes to a temporary file first and is
 * then swapped into place, with the old file kept as a backup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace PelteRex.Domain.Attribution
{
    /// <summary>
    /// File-backed outbox, bounded by records and bytes. Delivery updates are batched and
    /// committed via CommitAsync. A store with an unsupported schema is archived and replaced.
    /// </summary>
    public sealed class FileAttributionEventStore : IAttributionEventStore
    {
        /// <summary>
        /// EnsureLoadedAsync accepts envelopes at this version or version 1 and relabels them with
        /// this value. Any other version is archived and replaced by an empty store.
        /// </summary>
        public const int CurrentSchemaVersion = 2;

        private readonly string filePath;
        /// <summary>
        /// Both side files are named by appending a suffix to the main path, so all three live in
        /// the same directory.
        /// </summary>
        private readonly string temporaryPath;
        private readonly string backupPath;
        private readonly int maximumRecords;
        private readonly int maximumBytes;
        /// <summary>
        /// The constructor raises this and the two retention settings below to at least 1 instead
        /// of rejecting them.
        /// </summary>
        private readonly int maximumIdempotencyKeys;
        private readonly int terminalRetentionHours;
        private readonly int idempotencyRetentionDays;
        private readonly IAttributionLogger logger;
        /// <summary>
        /// One permit serializes every public operation; the helpers named Unsafe assume the caller
        /// already holds it and has loaded the envelope.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// This stays null until EnsureLoadedAsync runs, and the loaded flag below then stops any
        /// later reread of disk.
        /// </summary>
        private Envelope cached;
        private bool loaded;
        /// <summary>
        /// This is set when in-memory changes have not been written yet, and cleared only after
        /// PersistUnsafeAsync has swapped the new file into place.
        /// </summary>
        private bool dirty;

        /// <summary>
        /// Stores the outbox under Unity's persistentDataPath with the default limits.
        /// </summary>
        public FileAttributionEventStore(
            int maximumRecords = 2_000,
            int maximumBytes = 2_097_152,
            int maximumIdempotencyKeys = 5_000,
            int terminalRetentionHours = 24,
            int idempotencyRetentionDays = 30,
            IAttributionLogger logger = null)
            : this(
                Path.Combine(Application.persistentDataPath, "selvoro-attribution-outbox.json"),
                maximumRecords, maximumBytes, maximumIdempotencyKeys,
                terminalRetentionHours, idempotencyRetentionDays, logger)
        {
        }

        /// <summary>
        /// A blank path, fewer than one record or a byte limit under 1,024 throws; the remaining
        /// limits are clamped instead.
        /// </summary>
        public FileAttributionEventStore(
            string filePath,
            int maximumRecords,
            int maximumBytes,
            int maximumIdempotencyKeys = 5_000,
            int terminalRetentionHours = 24,
            int idempotencyRetentionDays = 30,
            IAttributionLogger logger = null)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("A storage path is required.", nameof(filePath));
            }
            if (maximumRecords < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumRecords));
            }
            if (maximumBytes < 1_024)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumBytes));
            }

            this.filePath = filePath;
            temporaryPath = filePath + ".tmp";
            backupPath = filePath + ".bak";
            this.maximumRecords = maximumRecords;
            this.maximumBytes = maximumBytes;
            this.maximumIdempotencyKeys = Math.Max(1, maximumIdempotencyKeys);
            this.terminalRetentionHours = Math.Max(1, terminalRetentionHours);
            this.idempotencyRetentionDays = Math.Max(1, idempotencyRetentionDays);
            this.logger = logger ?? NullAttributionLogger.Instance;
        }

        public string FilePath => filePath;

        /// <summary>
        /// An invalid record is reported as CapacityExceeded rather than throwing. A valid one is
        /// checked for duplicates, then room is made by expiry and eviction, and the record is
        /// appended and written to disk at once.
        /// </summary>
        public async Task<EventStoreSaveResult> SaveAsync(AttributionRecord record, CancellationToken cancellationToken)
        {
            if (record == null || record.trackingEvent == null ||
                string.IsNullOrWhiteSpace(record.trackingEvent.eventId))
            {
                return EventStoreSaveResult.CapacityExceeded;
            }

            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                // The duplicate test runs before expired records and keys are purged, so an entry
                // past its expiry that is still cached counts as a duplicate.
                if (ContainsUnsafe(record.trackingEvent.eventId, record.trackingEvent.idempotencyKey))
                {
                    return EventStoreSaveResult.Duplicate;
                }

                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                RemoveExpiredUnsafe(now);
                RemoveExpiredIdempotencyUnsafe(now);

                // When full, only one terminal record can be evicted to make room. If every record
                // still has work pending, the save is refused and nothing is dropped.
                if (cached.records.Count >= maximumRecords)
                {
                    if (!EvictTerminalUnsafe(1))
                    {
                        return EventStoreSaveResult.CapacityExceeded;
                    }
                }

                cached.records.Add(record.Snapshot());
                // The key is added only after the record, and both are rolled back if the persist
                // below fails, so a failed save does not block a retry with the same idempotency
                // key.
                List<IdempotencyEntry> keysBefore = cached.idempotencyKeys != null
                    ? new List<IdempotencyEntry>(cached.idempotencyKeys)
                    : null;
                AddIdempotencyKeyUnsafe(record.trackingEvent.idempotencyKey, now);

                try
                {
                    // Throws CapacityExceededException when the serialized envelope exceeds
                    // maximumBytes. That type derives from IOException, so both cases land in the
                    // first catch.
                    await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception) when (IsCapacityError(exception) || exception is IOException)
                {
                    // Removing the last element takes out exactly the record appended above,
                    // because the gate keeps any other call from appending in between.
                    cached.records.RemoveAt(cached.records.Count - 1);
                    cached.idempotencyKeys = keysBefore;
                    // Ordinary I/O failures also produce this capacity message and the
                    // CapacityExceeded result.
                    logger.Log(AttributionLogLevel.Warning,
                        "Outbox write rejected: capacity limit reached (" + exception.GetType().Name + ").");
                    return EventStoreSaveResult.CapacityExceeded;
                }
                catch
                {
                    // Any other failure, such as cancellation, is rolled back the same way and
                    // then rethrown.
                    cached.records.RemoveAt(cached.records.Count - 1);
                    cached.idempotencyKeys = keysBefore;
                    throw;
                }

                return EventStoreSaveResult.Saved;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Writes pending changes, mainly those left by UpdateDeliveryAsync. It does nothing if the
        /// store was never loaded or has nothing unsaved, and a failed write leaves dirty set so a
        /// later call tries again.
        /// </summary>
        public async Task CommitAsync(CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (!loaded || !dirty)
                {
                    return;
                }

                await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Returns up to limit snapshots of records that still have pending deliveries. Before
        /// selecting, it resets every Dispatching delivery to RetryPending and drops expired
        /// records, writing those changes to disk before returning.
        /// </summary>
        public async Task<IReadOnlyList<AttributionRecord>> GetPendingAsync(int limit, CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                // Every delivery still marked Dispatching at this point is treated as interrupted,
                // so a dispatch begun before this call becomes eligible to be handed out again.
                bool normalized = NormalizeInterruptedDispatchesUnsafe();
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // Only records expire here; idempotency keys are purged by SaveAsync and
                // RemoveExpiredAsync.
                bool expiredRemoved = RemoveExpiredUnsafe(now) > 0;
                if (normalized) dirty = true;
                if (expiredRemoved) dirty = true;

                // Highest priority first, then oldest.
                var indexes = new List<int>();
                // Records are selected by delivery state alone; nextAttemptUnixMilliseconds is not
                // checked, so a RetryPending delivery is returned before its retry time.
                for (int index = 0; index < cached.records.Count; index++)
                {
                    if (HasPendingDelivery(cached.records[index]))
                    {
                        indexes.Add(index);
                    }
                }

                // Comparing right to left sorts priority in descending order, so priority 5 comes
                // before priority 1. Ties fall back to an ordinal compare of createdAtUtc, which
                // matches time order only for fixed-width ISO strings in the same zone.
                indexes.Sort(delegate (int left, int right)
                {
                    int byPriority = cached.records[right].trackingEvent.priority
                        .CompareTo(cached.records[left].trackingEvent.priority);
                    if (byPriority != 0)
                    {
                        return byPriority;
                    }
                    return string.CompareOrdinal(
                        cached.records[left].trackingEvent.createdAtUtc,
                        cached.records[right].trackingEvent.createdAtUtc);
                });

                // A zero or negative limit yields an empty list, although normalization and expiry
                // still run and are persisted.
                int take = Math.Max(0, limit);
                var result = new List<AttributionRecord>(Math.Min(take, indexes.Count));
                for (int index = 0; index < indexes.Count && result.Count < take; index++)
                {
                    AttributionRecord snapshot = cached.records[indexes[index]].Snapshot();
                    // A record that has a pending delivery but reports IsTerminal is skipped and
                    // does not count toward the limit.
                    if (!snapshot.IsTerminal())
                    {
                        result.Add(snapshot);
                    }
                }

                if (dirty)
                {
                    // If this write throws, the exception propagates, no result is returned and
                    // dirty stays set.
                    await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
                }

                return result;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Replaces the first delivery whose provider name matches case-insensitively with a copy
        /// of the given one. It only marks the store dirty, so the change is lost unless
        /// CommitAsync or another persisting call follows. It returns false for blank input, an
        /// unknown event or a provider with no delivery entry.
        /// </summary>
        public async Task<bool> UpdateDeliveryAsync(
            string eventId,
            string providerName,
            ProviderDeliveryRecord delivery,
            CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(eventId) ||
                string.IsNullOrWhiteSpace(providerName) ||
                delivery == null)
            {
                return false;
            }

            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                AttributionRecord record = FindUnsafe(eventId);
                if (record == null || record.deliveries == null)
                {
                    return false;
                }

                for (int index = 0; index < record.deliveries.Count; index++)
                {
                    if (!string.Equals(record.deliveries[index].providerName, providerName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // FindUnsafe returns the live cached record, so this assignment changes the
                    // stored state directly. Copying keeps later edits to the caller's object out
                    // of the store.
                    record.deliveries[index] = CopyDelivery(delivery);
                    dirty = true;
                    return true;
                }

                return false;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Purges records and idempotency keys that expire at or before the time the caller
        /// supplies. The returned count covers records only, although expired keys alone are enough
        /// to trigger a write.
        /// </summary>
        public async Task<int> RemoveExpiredAsync(long nowUnixMilliseconds, CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);
                int removed = RemoveExpiredUnsafe(nowUnixMilliseconds);
                int expiredKeys = RemoveExpiredIdempotencyUnsafe(nowUnixMilliseconds);
                if (removed > 0 || expiredKeys > 0)
                {
                    await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
                }
                return removed;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Deletes every record for the purpose outright rather than marking it. Their idempotency
        /// keys stay in the key list, so saving the same key again is still reported as a
        /// duplicate.
        /// </summary>
        public async Task<int> SuppressForPurposeAsync(ConsentPurpose purpose, CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                int before = cached.records.Count;
                // Records without a tracking event are left in place here; RemoveExpiredUnsafe is
                // what discards those.
                cached.records.RemoveAll(delegate (AttributionRecord record)
                {
                    return record != null && record.trackingEvent != null &&
                           record.trackingEvent.purpose == purpose;
                });

                int removed = before - cached.records.Count;
                if (removed > 0)
                {
                    await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
                }
                return removed;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Marks each unfinished delivery for the provider as Suppressed while keeping the records.
        /// The count returned is of deliveries changed, not of records, and a blank provider name
        /// returns 0 without touching the store.
        /// </summary>
        public async Task<int> SuppressForProviderAsync(string providerName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(providerName))
            {
                return 0;
            }

            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                int changed = 0;
                // The round-trip "o" format of a UTC time gives a fixed-width string ending in Z,
                // the same shape that TryParseUnix reads back.
                string nowIso = DateTime.UtcNow.ToString("o");
                for (int recordIndex = 0; recordIndex < cached.records.Count; recordIndex++)
                {
                    List<ProviderDeliveryRecord> deliveries = cached.records[recordIndex].deliveries;
                    if (deliveries == null) continue;

                    for (int deliveryIndex = 0; deliveryIndex < deliveries.Count; deliveryIndex++)
                    {
                        ProviderDeliveryRecord delivery = deliveries[deliveryIndex];
                        if (!string.Equals(delivery.providerName, providerName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // Deliveries that are already sent, failed or suppressed keep their state,
                        // so running this twice changes nothing the second time.
                        if (delivery.state == ProviderDeliveryState.Pending ||
                            delivery.state == ProviderDeliveryState.RetryPending ||
                            delivery.state == ProviderDeliveryState.Dispatching)
                        {
                            delivery.state = ProviderDeliveryState.Suppressed;
                            // Clearing the next-attempt time leaves no scheduled retry on a
                            // suppressed delivery.
                            delivery.nextAttemptUnixMilliseconds = 0;
                            delivery.lastUpdatedAtUtc = nowIso;
                            changed++;
                        }
                    }
                }

                if (changed > 0)
                {
                    await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
                }
                return changed;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Reports whether the event id or idempotency key is known, either from a stored record or
        /// from a key kept after its record was removed.
        /// </summary>
        public async Task<bool> ContainsAsync(string eventId, string idempotencyKey, CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);
                return ContainsUnsafe(eventId, idempotencyKey);
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Counts records with any pending delivery as they stand in memory. It does not reset
        /// dispatches or purge expired records, so it can differ from what GetPendingAsync would
        /// return.
        /// </summary>
        public async Task<int> CountPendingAsync(CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);
                int count = 0;
                for (int index = 0; index < cached.records.Count; index++)
                {
                    if (HasPendingDelivery(cached.records[index]))
                    {
                        count++;
                    }
                }
                return count;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Builds counts from memory but takes the byte size from the file on disk, which lags
        /// behind while unsaved changes exist.
        /// </summary>
        public async Task<AttributionStoreStats> GetStatsAsync(CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                var statistics = new AttributionStoreStats
                {
                    StoredRecords = cached.records.Count,
                    IdempotencyKeys = cached.idempotencyKeys != null ? cached.idempotencyKeys.Count : 0,
                };

                for (int index = 0; index < cached.records.Count; index++)
                {
                    AttributionRecord record = cached.records[index];
                    // The two counts exclude each other: a record that has both a pending delivery
                    // and a permanently failed one counts only as pending.
                    if (HasPendingDelivery(record))
                    {
                        statistics.PendingRecords++;
                    }
                    else if (HasFailed(record))
                    {
                        statistics.FailedRecords++;
                    }
                }

                try
                {
                    if (File.Exists(filePath))
                    {
                        statistics.ApproximateBytes = new FileInfo(filePath).Length;
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    // -1 marks a size that could not be read; a missing file leaves the property
                    // at its default.
                    statistics.ApproximateBytes = -1;
                }

                return statistics;
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Removes terminal records created at or before the retention cutoff. Age is measured from
        /// createdAtUtc, not from when the record became terminal.
        /// </summary>
        public async Task<int> PruneAsync(long nowUnixMilliseconds, CancellationToken cancellationToken)
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await EnsureLoadedAsync(cancellationToken).ConfigureAwait(false);

                int removed = 0;
                // With the default 24 hours the window is 86,400,000 ms, so the cutoff is the
                // caller's time minus that amount.
                long cutoff = nowUnixMilliseconds - TimeSpan.FromHours(terminalRetentionHours).Ticks / TimeSpan.TicksPerMillisecond;
                // Walking backwards lets RemoveAt run without skipping the element that shifts
                // into the freed slot.
                for (int index = cached.records.Count - 1; index >= 0; index--)
                {
                    AttributionRecord record = cached.records[index];
                    if (!record.IsTerminal())
                    {
                        continue;
                    }

                    long stamp;
                    if (!TryParseUnix(record.trackingEvent.createdAtUtc, out stamp))
                    {
                        // An unreadable timestamp counts as the Unix epoch, so such a record is
                        // pruned whenever the cutoff is at or after it.
                        stamp = 0;
                    }

                    if (stamp <= cutoff)
                    {
                        cached.records.RemoveAt(index);
                        removed++;
                    }
                }

                if (removed > 0)
                {
                    await PersistUnsafeAsync(cancellationToken).ConfigureAwait(false);
                }
                return removed;
            }
            finally
            {
                gate.Release();
            }
        }

        // ------------------------------------------------------------------
        // Persistence
        // ------------------------------------------------------------------

        private async Task EnsureLoadedAsync(CancellationToken cancellationToken)
        {
            // Once loaded, the in-memory envelope is authoritative and later changes made to the
            // file by other means are never read.
            if (loaded)
            {
                return;
            }

            // ReadEnvelopeAsync returns null for a missing, blank, oversized or unparseable file,
            // and any of these sends the load to the backup.
            Envelope loadedEnvelope = await ReadEnvelopeAsync(filePath, cancellationToken).ConfigureAwait(false);
            if (loadedEnvelope == null)
            {
                loadedEnvelope = await ReadEnvelopeAsync(backupPath, cancellationToken).ConfigureAwait(false);
            }

            if (loadedEnvelope == null)
            {
                // Nothing is written here; the file first appears at the next persist.
                cached = new Envelope();
                loaded = true;
                return;
            }

            if (loadedEnvelope.schemaVersion != CurrentSchemaVersion &&
                loadedEnvelope.schemaVersion != 1)
            {
                // Only the main file is archived, even when the envelope came from the backup.
                // After the rename the next persist writes a fresh main file; if the rename fails,
                // File.Replace moves the old file to the backup path at that write.
                QuarantineUnsafe(filePath, "unsupported-schema-" + loadedEnvelope.schemaVersion);
                logger.Log(AttributionLogLevel.Warning,
                    "Outbox schema v" + loadedEnvelope.schemaVersion + " is unsupported; archived and started empty.");
                cached = new Envelope();
                loaded = true;
                return;
            }

            if (loadedEnvelope.records == null)
            {
                loadedEnvelope.records = new List<AttributionRecord>();
            }
            if (loadedEnvelope.idempotencyKeys == null)
            {
                loadedEnvelope.idempotencyKeys = new List<IdempotencyEntry>();
            }

            // Version 1 data is kept as it is and only relabelled; it is written out as the
            // current version at the next persist.
            loadedEnvelope.schemaVersion = CurrentSchemaVersion;

            cached = loadedEnvelope;
            loaded = true;
        }

        private async Task<Envelope> ReadEnvelopeAsync(string path, CancellationToken cancellationToken)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                // The token only keeps the read from starting; once the file read is running it
                // completes regardless.
                string json = await Task.Run(delegate ()
                {
                    return File.ReadAllText(path, System.Text.Encoding.UTF8);
                }, cancellationToken).ConfigureAwait(false);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                // The limit is measured on the UTF-8 byte count of the decoded text, the same
                // measure PersistUnsafeAsync applies when writing.
                if (System.Text.Encoding.UTF8.GetByteCount(json) > maximumBytes)
                {
                    // This exception and the one below are caught by the general handler below, so
                    // they end as a logged warning and a null result rather than reaching the
                    // caller.
                    throw new InvalidDataException("Outbox exceeds size limit.");
                }

                Envelope envelope = JsonUtility.FromJson<Envelope>(json);
                if (envelope == null)
                {
                    throw new InvalidDataException("Outbox JSON did not deserialize.");
                }
                return envelope;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is the one failure that escapes; everything else makes the caller
                // fall back to the backup or to an empty store.
                throw;
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Warning,
                    "Outbox file could not be read (" + exception.GetType().Name + "); trying the backup.");
                return null;
            }
        }

        /// <summary>
        /// Serializes the whole cached envelope on every call, writes it to the temporary path, and
        /// then swaps it into place, keeping the previous main file as the backup.
        /// </summary>
        private async Task PersistUnsafeAsync(CancellationToken cancellationToken)
        {
            string json = JsonUtility.ToJson(cached);
            // The size check runs before any file is touched, so an oversized state throws
            // CapacityExceededException while the files on disk and the dirty flag stay as they
            // were.
            if (System.Text.Encoding.UTF8.GetByteCount(json) > maximumBytes)
            {
                throw new CapacityExceededException("Attribution outbox capacity limit reached.");
            }

            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            await Task.Run(delegate ()
            {
                WriteDurably(temporaryPath, json);
            }, cancellationToken).ConfigureAwait(false);

            // A cancellation seen after the temporary file is written leaves the main file
            // unchanged and the store still dirty.
            cancellationToken.ThrowIfCancellationRequested();

            // On the very first write there is nothing to back up, so the temporary file is simply
            // renamed.
            if (!File.Exists(filePath))
            {
                File.Move(temporaryPath, filePath);
                dirty = false;
                return;
            }

            try
            {
                // File.Replace puts the new content in place and moves the previous main file to
                // the backup path in one call.
                File.Replace(temporaryPath, filePath, backupPath, ignoreMetadataErrors: true);
            }
            catch (Exception exception) when (exception is PlatformNotSupportedException ||
                                               exception is IOException ||
                                               exception is UnauthorizedAccessException)
            {
                // Fallback when File.Replace is unavailable or fails. The backup is copied before
                // the delete, so if the process stops before the move, the next load finds no main
                // file and reads that backup.
                File.Copy(filePath, backupPath, overwrite: true);
                File.Delete(filePath);
                File.Move(temporaryPath, filePath);
            }

            // Cleared only after the new file is in place, so any failure above leaves the change
            // pending for CommitAsync.
            dirty = false;
        }

        /// <summary>
        /// Writes UTF-8 without a byte-order mark, and FileMode.Create truncates any leftover
        /// temporary file. WriteThrough and Flush(true) push the bytes to the device before the
        /// file is renamed into place.
        /// </summary>
        private static void WriteDurably(string path, string json)
        {
            var encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            try
            {
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None,
                    bufferSize: 4_096, options: FileOptions.WriteThrough))
                using (var writer = new StreamWriter(stream, encoding))
                {
                    writer.Write(json);
                    writer.Flush();
                    stream.Flush(flushToDisk: true);
                }
            }
            catch (Exception exception) when (exception is NotSupportedException || exception is ArgumentException)
            {
                // The plain rewrite still produces the same content but gives up the write-through
                // and flush-to-disk steps.
                File.WriteAllText(path, json, encoding);
            }
        }

        /// <summary>
        /// Renames the file to a timestamped name, such as the path plus ".unsupported-schema-3-"
        /// and the UTC time with ".json". A failure is only logged, and loading still continues
        /// with an empty store.
        /// </summary>
        private void QuarantineUnsafe(string path, string suffix)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }

                string destination = path + "." + suffix + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".json";
                File.Move(path, destination);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                logger.Log(AttributionLogLevel.Warning,
                    "Outbox quarantine failed (" + exception.GetType().Name + ").");
            }
        }

        // ------------------------------------------------------------------
        // Index helpers (all unsafe: caller holds gate post-load)
        // ------------------------------------------------------------------

        private bool ContainsUnsafe(string eventId, string idempotencyKey)
        {
            // Live records are checked first, by ordinal event id and then by key. The retained
            // key list is checked afterwards, so keys outlive records that were pruned, suppressed
            // or evicted.
            for (int index = 0; index < cached.records.Count; index++)
            {
                TrackingEvent trackingEvent = cached.records[index].trackingEvent;
                if (trackingEvent == null)
                {
                    continue;
                }

                if (string.Equals(trackingEvent.eventId, eventId, StringComparison.Ordinal))
                {
                    return true;
                }

                // A blank key never matches, so events without one are deduplicated by event id
                // alone.
                if (!string.IsNullOrWhiteSpace(idempotencyKey) &&
                    string.Equals(trackingEvent.idempotencyKey, idempotencyKey, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            if (string.IsNullOrWhiteSpace(idempotencyKey) || cached.idempotencyKeys == null)
            {
                return false;
            }

            for (int index = 0; index < cached.idempotencyKeys.Count; index++)
            {
                if (string.Equals(cached.idempotencyKeys[index].key, idempotencyKey, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Blank keys are not recorded. A known key has its expiry extended, and a new key is
        /// appended after the oldest entries are trimmed to stay within maximumIdempotencyKeys.
        /// </summary>
        private void AddIdempotencyKeyUnsafe(string idempotencyKey, long now)
        {
            if (string.IsNullOrWhiteSpace(idempotencyKey))
            {
                return;
            }

            if (cached.idempotencyKeys == null)
            {
                cached.idempotencyKeys = new List<IdempotencyEntry>();
            }

            for (int index = 0; index < cached.idempotencyKeys.Count; index++)
            {
                if (string.Equals(cached.idempotencyKeys[index].key, idempotencyKey, StringComparison.Ordinal))
                {
                    cached.idempotencyKeys[index].expiresAtUnixMilliseconds = ExpiryOf(now);
                    return;
                }
            }

            // Trimming goes by list position, not expiry: with the limit at 5,000 and 5,000 keys
            // stored, the first one is dropped before the new key is added. A refreshed key keeps
            // its old position and so can be trimmed early.
            while (cached.idempotencyKeys.Count >= maximumIdempotencyKeys)
            {
                cached.idempotencyKeys.RemoveAt(0);
            }

            cached.idempotencyKeys.Add(new IdempotencyEntry
            {
                key = idempotencyKey,
                expiresAtUnixMilliseconds = ExpiryOf(now),
            });
        }

        private long ExpiryOf(long now)
        {
            // With the default 30 days this adds 2,592,000,000 ms to the given time.
            return now + TimeSpan.FromDays(idempotencyRetentionDays).Ticks / TimeSpan.TicksPerMillisecond;
        }

        private int RemoveExpiredIdempotencyUnsafe(long now)
        {
            if (cached.idempotencyKeys == null)
            {
                return 0;
            }

            int removed = 0;
            for (int index = cached.idempotencyKeys.Count - 1; index >= 0; index--)
            {
                // An expiry exactly equal to the current time counts as expired, the same rule
                // RemoveExpiredUnsafe applies to records.
                if (cached.idempotencyKeys[index].expiresAtUnixMilliseconds <= now)
                {
                    cached.idempotencyKeys.RemoveAt(index);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Returns the cached instance itself, not a snapshot, so callers that mutate it must set
        /// dirty.
        /// </summary>
        private AttributionRecord FindUnsafe(string eventId)
        {
            for (int index = 0; index < cached.records.Count; index++)
            {
                TrackingEvent trackingEvent = cached.records[index].trackingEvent;
                if (trackingEvent != null &&
                    string.Equals(trackingEvent.eventId, eventId, StringComparison.Ordinal))
                {
                    return cached.records[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes terminal records from the front of the list, which holds the oldest appended
        /// records. It returns true only if the required number was reached; any records already
        /// evicted stay removed either way.
        /// </summary>
        private bool EvictTerminalUnsafe(int required)
        {
            int evicted = 0;
            for (int index = 0; index < cached.records.Count && evicted < required; index++)
            {
                if (cached.records[index].IsTerminal())
                {
                    cached.records.RemoveAt(index);
                    // Stepping back after RemoveAt makes the next pass look at the element that
                    // moved into this slot.
                    index--;
                    evicted++;
                }
            }

            if (evicted > 0)
            {
                logger.Log(AttributionLogLevel.Debug,
                    "Outbox evicted " + evicted + " terminal record(s) for capacity.");
            }
            return evicted >= required;
        }

        private int RemoveExpiredUnsafe(long now)
        {
            int removed = 0;
            for (int index = cached.records.Count - 1; index >= 0; index--)
            {
                // A record without a tracking event cannot be matched or sorted, so it is always
                // discarded here.
                TrackingEvent trackingEvent = cached.records[index].trackingEvent;
                if (trackingEvent == null)
                {
                    cached.records.RemoveAt(index);
                    removed++;
                    continue;
                }

                long expiresAt = trackingEvent.expiresAtUnixMilliseconds;
                // An expiry of zero or less means the record never expires. One expiring at 1,000
                // ms is removed when now is 1,000 or later.
                if (expiresAt > 0 && expiresAt <= now)
                {
                    cached.records.RemoveAt(index);
                    removed++;
                }
            }
            return removed;
        }

        private bool NormalizeInterruptedDispatchesUnsafe()
        {
            bool changed = false;
            for (int recordIndex = 0; recordIndex < cached.records.Count; recordIndex++)
            {
                List<ProviderDeliveryRecord> deliveries = cached.records[recordIndex].deliveries;
                if (deliveries == null) continue;

                for (int deliveryIndex = 0; deliveryIndex < deliveries.Count; deliveryIndex++)
                {
                    if (deliveries[deliveryIndex].state == ProviderDeliveryState.Dispatching)
                    {
                        // The interruption is recorded in lastErrorType, while attemptCount and
                        // nextAttemptUnixMilliseconds are left unchanged.
                        deliveries[deliveryIndex].state = ProviderDeliveryState.RetryPending;
                        deliveries[deliveryIndex].lastErrorType = "Interrupted";
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Dispatching counts as pending alongside Pending and RetryPending, so in-flight records
        /// stay in pending counts and in GetPendingAsync selection.
        /// </summary>
        private static bool HasPendingDelivery(AttributionRecord record)
        {
            if (record == null || record.deliveries == null)
            {
                return false;
            }

            for (int index = 0; index < record.deliveries.Count; index++)
            {
                ProviderDeliveryState state = record.deliveries[index].state;
                if (state == ProviderDeliveryState.Pending ||
                    state == ProviderDeliveryState.Dispatching ||
                    state == ProviderDeliveryState.RetryPending)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only FailedPermanent counts here; RetryPending is still treated as pending.
        /// </summary>
        private static bool HasFailed(AttributionRecord record)
        {
            if (record == null || record.deliveries == null)
            {
                return false;
            }

            for (int index = 0; index < record.deliveries.Count; index++)
            {
                if (record.deliveries[index].state == ProviderDeliveryState.FailedPermanent)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TryParseUnix(string isoUtc, out long unixMilliseconds)
        {
            unixMilliseconds = 0;
            if (string.IsNullOrEmpty(isoUtc))
            {
                return false;
            }

            DateTime parsed;
            // RoundtripKind keeps a Z suffix or offset as UTC or local. A string with neither
            // parses as unspecified, and ToUniversalTime then treats it as local time.
            if (!DateTime.TryParse(isoUtc, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out parsed))
            {
                return false;
            }

            unixMilliseconds = new DateTimeOffset(parsed.ToUniversalTime()).ToUnixTimeMilliseconds();
            return true;
        }

        private static ProviderDeliveryRecord CopyDelivery(ProviderDeliveryRecord value)
        {
            // A field-by-field copy, so the stored delivery never shares an instance with the
            // caller.
            return new ProviderDeliveryRecord
            {
                providerName = value.providerName,
                state = value.state,
                attemptCount = value.attemptCount,
                nextAttemptUnixMilliseconds = value.nextAttemptUnixMilliseconds,
                lastErrorType = value.lastErrorType,
                lastUpdatedAtUtc = value.lastUpdatedAtUtc,
            };
        }

        /// <summary>
        /// Because this type derives from IOException, this check is used to tell capacity failures
        /// apart from other I/O errors.
        /// </summary>
        private static bool IsCapacityError(Exception ex)
        {
            return ex is CapacityExceededException;
        }

        /// <summary>
        /// Unity's JsonUtility serializes these public fields, and the initializers make a new
        /// envelope empty and at the current version.
        /// </summary>
        [Serializable]
        private sealed class Envelope
        {
            public int schemaVersion = CurrentSchemaVersion;
            public List<AttributionRecord> records = new List<AttributionRecord>();
            public List<IdempotencyEntry> idempotencyKeys = new List<IdempotencyEntry>();
        }

        /// <summary>
        /// Key entries are kept apart from records so that duplicate detection survives removal of
        /// the record itself.
        /// </summary>
        [Serializable]
        private sealed class IdempotencyEntry
        {
            public string key;
            public long expiresAtUnixMilliseconds;
        }

        /// <summary>
        /// Deriving from IOException means any handler catching IOException also catches capacity
        /// failures; callers other than SaveAsync see it propagate.
        /// </summary>
        private sealed class CapacityExceededException : IOException
        {
            public CapacityExceededException(string message) : base(message)
            {
            }
        }
    }
}

/*
 * Stores one tracking event together with a delivery entry per provider, each holding state,
 * attempt count, a retry timestamp and the last error type. The query methods derive the record's
 * overall status from those entries. Snapshot produces a copy independent of both the event and
 * the delivery list.
 */
using System;
using System.Collections.Generic;

namespace PelteRex.Domain.Attribution
{
    [Serializable]
    public sealed class ProviderDeliveryRecord
    {
        public string providerName;
        public ProviderDeliveryState state;
        public int attemptCount;
        public long nextAttemptUnixMilliseconds;
        public string lastErrorType;
        public string lastUpdatedAtUtc;
    }

    [Serializable]
    public sealed class AttributionRecord
    {
        public TrackingEvent trackingEvent;
        public List<ProviderDeliveryRecord> deliveries = new List<ProviderDeliveryRecord>();

        /// <summary>
        /// Deep copy: the event through its own Snapshot and each delivery field by field; null
        /// delivery entries are dropped from the copy.
        /// </summary>
        public AttributionRecord Snapshot()
        {
            AttributionRecord copy = new AttributionRecord {
                trackingEvent = trackingEvent != null ? trackingEvent.Snapshot() : null,
                deliveries = new List<ProviderDeliveryRecord>(deliveries != null ? deliveries.Count : 0)
            };
            if (deliveries != null)
            {
                for (int index = 0; index < deliveries.Count; index++)
                {
                    ProviderDeliveryRecord delivery = deliveries[index];
                    if (delivery == null) continue;
                    copy.deliveries.Add(new ProviderDeliveryRecord {
                        providerName = delivery.providerName, state = delivery.state,
                        attemptCount = delivery.attemptCount, nextAttemptUnixMilliseconds = delivery.nextAttemptUnixMilliseconds,
                        lastErrorType = delivery.lastErrorType, lastUpdatedAtUtc = delivery.lastUpdatedAtUtc
                    });
                }
            }
            return copy;
        }

        public ProviderDeliveryRecord FindDelivery(string providerName)
        {
            if (deliveries == null) return null;
            for (int index = 0; index < deliveries.Count; index++)
            {
                // Compared ignoring case and the first match wins; null when no entry matches.
                if (string.Equals(deliveries[index].providerName, providerName, StringComparison.OrdinalIgnoreCase)) return deliveries[index];
            }
            return null;
        }

        public bool IsTerminal()
        {
            // A record with no deliveries counts as terminal. Example: entries in AcceptedBySdk
            // and RetryPending give false, because RetryPending is still open.
            if (deliveries == null || deliveries.Count == 0) return true;
            for (int index = 0; index < deliveries.Count; index++)
            {
                ProviderDeliveryState state = deliveries[index].state;
                if (state == ProviderDeliveryState.Pending || state == ProviderDeliveryState.Dispatching || state == ProviderDeliveryState.RetryPending) return false;
            }
            return true;
        }

        public bool IsFullyAccepted()
        {
            // Empty deliveries give false here, so a record with no deliveries is terminal yet
            // never fully accepted.
            if (deliveries == null || deliveries.Count == 0) return false;
            for (int index = 0; index < deliveries.Count; index++)
            {
                if (deliveries[index].state != ProviderDeliveryState.AcceptedBySdk) return false;
            }
            return true;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// Manages send reliability:
    /// - Automatic retransmission when ack is not received
    /// - Duplicate message filtering
    ///
    /// Usage:
    ///   1. Call EnqueueReliable / TrackReliable when transmitting reliable messages
    ///   2. SocketClient periodically iterates GetItemsToResend()
    ///      and retransmits items with expired resend intervals
    ///   3. Remove from buffer when response arrives via ProcessAck()
    ///   4. Clear() on reconnection or disconnect
    /// </summary>
    public class ReliabilityManager
    {
        private readonly SendBuffer _sendBuffer;
        private readonly SocketConfig _config;

        // Store only received keys (500 most-recent, FIFO eviction)
        private readonly HashSet<string> _receivedKeys = new HashSet<string>();
        private readonly Queue<string> _receivedIdQueue = new Queue<string>();
        private const int MaxReceivedIds = 500;

        public ReliabilityManager(SendBuffer sendBuffer, SocketConfig config)
        {
            _sendBuffer = sendBuffer;
            _config = config;
        }

        /// <summary>
        /// Marks a reliable message as sent and tracks it for resend.
        /// </summary>
        public SendBufferItem EnqueueReliable(ObjectForSend objectForSend)
        {
            // Marked sent at creation, so SendCount starts at 1 and the first resend waits a full
            // ResendInterval from now.
            SendBufferItem item = new SendBufferItem(objectForSend);
            item.MarkSent();
            _sendBuffer.Add(item);
            return item;
        }

        /// <summary>
        /// Tracks an item that the socket already sent (TrackSentMessage path).
        /// Does not mark as SENT — the caller has already confirmed transmission.
        /// </summary>
        public SendBufferItem TrackReliable(ObjectForSend objectForSend)
        {
            // SendCount stays 0 and LastSendTime stays MinValue, so the first GetItemsToResend
            // call returns this item immediately.
            SendBufferItem item = new SendBufferItem(objectForSend);
            _sendBuffer.Add(item);
            return item;
        }

        /// <summary>
        /// Returns the list of items to resend whose resend interval has elapsed.
        /// Items past their lifetime or retry limit are removed from the buffer
        /// and reported through OnItemsDropped. No direct send — the caller decides how to send.
        /// </summary>
        public List<SendBufferItem> GetItemsToResend()
        {
            List<SendBufferItem> allItems = _sendBuffer.GetAll();
            List<SendBufferItem> result = new List<SendBufferItem>();
            List<SendBufferItem> dropped = new List<SendBufferItem>();
            List<SendBufferItem> exhausted = new List<SendBufferItem>();
            DateTime now = DateTime.UtcNow;

            foreach (SendBufferItem item in allItems)
            {
                // Drop items past their lifetime so a long offline gap does not
                // let old events replay on reconnect. The buffer is only mutated
                // after the scan, never mid-loop.
                if (item.IsExpired(_config.MessageTTL))
                {
                    dropped.Add(item);
                    SelvoroLog.Warning(
                        $"[ReliabilityManager] Reliable send expired (TTL={_config.MessageTTL}s) | "
                            + $"RequestIndex={item.objectForSend.requestIndex}, "
                            + $"Age={(now - item.CreatedTime).TotalSeconds:F1}s, "
                            + $"SendCount={item.SendCount}"
                    );
                    continue;
                }
                if (item.IsMaxRetryExceeded(_config.MaxResendAttempts))
                {
                    exhausted.Add(item);
                    SelvoroLog.Warning(
                        $"[ReliabilityManager] Reliable send exceeded max attempts "
                            + $"(Max={_config.MaxResendAttempts}) | "
                            + $"RequestIndex={item.objectForSend.requestIndex}, "
                            + $"SendCount={item.SendCount}"
                    );
                    continue;
                }

                // With a ResendInterval of 2 and a last send 2.5 s ago, the item is returned; at
                // 1.9 s it waits. Items returned here are not marked sent; the caller must call
                // MarkSent for the retry count to advance.
                double elapsedSeconds = (now - item.LastSendTime).TotalSeconds;
                if (elapsedSeconds >= _config.ResendInterval)
                {
                    result.Add(item);
                }
            }

            Drop(dropped, "ttl");
            Drop(exhausted, "retry");
            return result;
        }

        /// <summary>
        /// Fires from GetItemsToResend() for each non-empty set of removed items,
        /// with the reason: "ttl" for items past their lifetime, "retry" for items
        /// that exceeded the resend limit. Lets the game surface the loss instead
        /// of it disappearing silently. Called AFTER the buffer is mutated.
        /// </summary>
        public event Action<List<SendBufferItem>, string> OnItemsDropped;

        private void Drop(List<SendBufferItem> items, string reason)
        {
            if (items == null || items.Count == 0) return;
            _sendBuffer.RemoveItems(items);
            OnItemsDropped?.Invoke(items, reason);
        }

        /// <summary>
        /// Removes the corresponding message from the buffer when a response
        /// (with receivedDateTime set) arrives from the server.
        /// </summary>
        public void ProcessAck(ObjectForSend ackObjectForSend)
        {
            // A message without receivedDateTime is not treated as a response and removes nothing.
            if (!ackObjectForSend.receivedDateTime.HasValue)
            {
                return;
            }

            _sendBuffer.RemoveAcked(
                ackObjectForSend.requestIndex,
                ackObjectForSend.sendDateTime
            );
        }

        /// <summary>
        /// Suspends TTL across the wire-down phase.
        /// </summary>
        public void SuspendTtl()
        {
            var all = _sendBuffer.GetAll();
            foreach (var it in all) it.SuspendTtl();
        }

        /// <summary>
        /// Resumes TTL after reconnect.
        /// </summary>
        public void ResumeTtl()
        {
            var all = _sendBuffer.GetAll();
            foreach (var it in all) it.ResumeTtl();
        }

        /// <summary>
        /// Filters duplicates, keeping the 500 most-recent unique keys.
        /// Returns true if duplicate (caller should discard), false if unique.
        /// </summary>
        public bool IsDuplicate(ObjectForSend objectForSend)
        {
            // The key joins requestIndex and the send timestamp ticks, so the same index sent at
            // two different times counts as two messages.
            string key =
                $"{objectForSend.requestIndex}_{objectForSend.sendDateTime.Ticks}";

            if (_receivedKeys.Contains(key))
            {
                return true;
            }

            _receivedKeys.Add(key);
            _receivedIdQueue.Enqueue(key);

            // At most one eviction per call keeps the window at exactly 500 keys; the 501st unique
            // key drops the oldest.
            if (_receivedIdQueue.Count > MaxReceivedIds)
            {
                string old = _receivedIdQueue.Dequeue();
                _receivedKeys.Remove(old);
            }

            return false;
        }

        /// <summary>
        /// Clears the send buffer and the duplicate-detection state.
        /// </summary>
        public void Clear()
        {
            _sendBuffer.Clear();
            _receivedKeys.Clear();
            _receivedIdQueue.Clear();
        }
    }
}

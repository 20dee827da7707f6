using System;

namespace Network
{
    /// <summary>
    /// A single entry in the send buffer representing a sent reliable message.
    /// </summary>
    public class SendBufferItem
    {
        /// <summary>
        /// The message object that was sent.
        /// </summary>
        public ObjectForSend objectForSend { get; }

        /// <summary>
        /// Number of times this message has been marked as sent (0 = not yet marked).
        /// </summary>
        public int SendCount { get; private set; }

        /// <summary>
        /// UTC timestamp of the most recent send attempt.
        /// </summary>
        public DateTime LastSendTime { get; private set; }

        /// <summary>
        /// UTC timestamp when this item was first added to the buffer.
        /// </summary>
        public DateTime CreatedTime { get; }

        // TTL tracking — track suspension time
        private DateTime? _suspendStarted = null;
        private TimeSpan _ttlSuspended = TimeSpan.Zero;

        public SendBufferItem(ObjectForSend objectForSend)
        {
            this.objectForSend = objectForSend;
            SendCount = 0;
            CreatedTime = DateTime.UtcNow;
            // MinValue makes an item that was never marked sent look overdue for resend at once.
            LastSendTime = DateTime.MinValue;
        }

        /// <summary>
        /// Marks this item as sent, incrementing the send count and stamping the time.
        /// </summary>
        public void MarkSent()
        {
            SendCount++;
            LastSendTime = DateTime.UtcNow;
        }

        /// <summary>
        /// True if this item has reached the maximum resend attempt limit.
        /// </summary>
        public bool IsMaxRetryExceeded(int maxRetryAttempts)
        {
            // Inclusive: with a limit of 3, an item is exhausted once it has been marked sent
            // three times.
            return SendCount >= maxRetryAttempts;
        }

        /// <summary>
        /// True if this item has been waiting at least ttlSeconds of
        /// effective (non-suspended) time since it was buffered. ttlSeconds
        /// &lt;= 0 disables the check (returns false). The comparison is
        /// inclusive (age &gt;= ttl).
        /// </summary>
        public bool IsExpired(float ttlSeconds)
        {
            if (ttlSeconds <= 0f) return false;
            DateTime now = DateTime.UtcNow;

            // Add any current suspension period
            TimeSpan suspendTime = _ttlSuspended;
            if (_suspendStarted.HasValue)
            {
                suspendTime += now - _suspendStarted.Value;
            }

            // An open suspension counts up to now, so TTL does not advance while suspended.
            // Created 100 s ago with 30 s suspended gives an effective age of 70 s.
            double effective = (now - CreatedTime - suspendTime).TotalSeconds;
            return effective >= ttlSeconds;
        }

        /// <summary>
        /// Suspends TTL (called when connection drops).
        /// </summary>
        public void SuspendTtl()
        {
            // Repeated suspends keep the first start time so that the suspended span is not
            // shortened.
            if (_suspendStarted.HasValue) return; // Already suspended
            _suspendStarted = DateTime.UtcNow;
        }

        /// <summary>
        /// Resumes TTL (called after reconnect).
        /// </summary>
        public void ResumeTtl()
        {
            if (!_suspendStarted.HasValue) return;
            // Suspended spans accumulate across several drop/reconnect cycles.
            _ttlSuspended += (DateTime.UtcNow - _suspendStarted.Value);
            _suspendStarted = null;
        }
    }
}

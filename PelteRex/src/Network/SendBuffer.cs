using System;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// Send buffer — stores in-flight reliable messages.
    /// Thread-safe via lock.
    /// </summary>
    public class SendBuffer
    {
        private readonly List<SendBufferItem> _items = new List<SendBufferItem>();
        private readonly object _lock = new object();

        /// <summary>
        /// Adds an item to the buffer.
        /// </summary>
        public void Add(SendBufferItem item)
        {
            lock (_lock)
            {
                _items.Add(item);
            }
        }

        /// <summary>
        /// Removes an item from the buffer.
        /// Matched by requestIndex + sendDateTime.
        /// </summary>
        public void RemoveAcked(int requestIndex, DateTime sendDateTime)
        {
            lock (_lock)
            {
                // Every buffered item matching both fields is removed, including more than one if
                // they share the key.
                _items.RemoveAll(i =>
                    i.objectForSend.requestIndex == requestIndex
                    && i.objectForSend.sendDateTime == sendDateTime
                );
            }
        }

        /// <summary>
        /// Removes the given items from the buffer by reference. Used by the
        /// resend loop to drop expired or exhausted items discovered during its
        /// scan pass (see ReliabilityManager.GetItemsToResend). Identity-based
        /// remove-set — deliberately not keyed on requestIndex+sendDateTime,
        /// because two distinct items may share a sendDateTime. Matching by
        /// reference removes exactly the set scanned.
        /// </summary>
        public void RemoveItems(List<SendBufferItem> itemsToRemove)
        {
            if (itemsToRemove == null || itemsToRemove.Count == 0)
            {
                return;
            }

            // The set is built outside the lock to keep the locked section short; membership is by
            // reference because SendBufferItem does not override equality.
            var removeSet = new HashSet<SendBufferItem>(itemsToRemove);
            lock (_lock)
            {
                _items.RemoveAll(i => removeSet.Contains(i));
            }
        }

        /// <summary>
        /// Returns a snapshot of all items in the buffer.
        /// </summary>
        public List<SendBufferItem> GetAll()
        {
            lock (_lock)
            {
                // A copy is returned so callers can iterate while other threads add or remove
                // items.
                return new List<SendBufferItem>(_items);
            }
        }

        /// <summary>
        /// Finds an item by requestIndex and sendDateTime.
        /// Returns null if not found.
        /// </summary>
        public SendBufferItem Find(int requestIndex, long sendDateTimeTicks)
        {
            lock (_lock)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    SendBufferItem item = _items[i];
                    if (
                        item.objectForSend.requestIndex == requestIndex
                        && item.objectForSend.sendDateTime.Ticks == sendDateTimeTicks
                    )
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Current number of buffered in-flight messages.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _items.Count;
                }
            }
        }

        /// <summary>
        /// Observability snapshot of buffer pressure. Read-only; never mutates.
        /// Callers decide what to do with the numbers. Approximate bytes use a
        /// rough per-item heuristic (payload string lengths + object overhead)
        /// sufficient for logging/thresholds but not exact allocation accounting.
        /// </summary>
        public void ReadPressure(
            out int count,
            out double oldestAgeSeconds,
            out int approxBytes
        )
        {
            lock (_lock)
            {
                count = _items.Count;
                approxBytes = 0;
                // Starts at MaxValue so that the first item always becomes the oldest; with no
                // items the age is reported as 0 instead of an age against MaxValue.
                DateTime oldest = DateTime.MaxValue;
                for (int i = 0; i < _items.Count; i++)
                {
                    SendBufferItem it = _items[i];
                    if (it.CreatedTime < oldest) oldest = it.CreatedTime;
                    ObjectForSend o = it.objectForSend;
                    // Each item counts a fixed 64 bytes plus 2 bytes per UTF-16 char of each
                    // payload string: two strings of 10 and 20 chars give 64 + 60 = 124.
                    approxBytes += 64;
                    if (o != null && o.objectData != null)
                    {
                        for (int k = 0; k < o.objectData.Count; k++)
                        {
                            string s = o.objectData[k];
                            if (s != null) approxBytes += s.Length * 2;
                        }
                    }
                }
                oldestAgeSeconds = count == 0 ? 0d : (DateTime.UtcNow - oldest).TotalSeconds;
            }
        }

        /// <summary>
        /// Removes all items from the buffer.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }
    }
}

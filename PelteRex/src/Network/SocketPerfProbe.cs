/*
 * Accumulates socket and frame timing statistics in static fields that any thread may update, and
 * turns them into a one-line text report. Recording methods add durations and counts with
 * Interlocked operations, keep running maxima through a compare-exchange loop, and overwrite
 * current depths with Volatile writes. SampleFrame, called with the unscaled frame delta, fills a
 * frame-time ring buffer and, when AutoReport is on, logs BuildSummary once ReportInterval seconds
 * have accumulated. BuildSummary reads each counter, derives averages and frame percentiles, and
 * does not reset the totals, so averages and maxima cover everything recorded so far. Each public
 * method begins by checking Enabled.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.Profiling;

namespace Network
{
    /// <summary>
    /// Low-overhead gameplay-socket telemetry. In this build Enabled is fixed
    /// to false, so every entry point returns immediately without changing
    /// network behavior.
    /// </summary>
    public static class SocketPerfProbe
    {
        public const bool IsCompiledIn = false;
        /// <summary>
        /// Size of the frame-time ring buffer; once 512 samples are stored each new one overwrites
        /// the oldest, so percentiles describe at most the last 512 frames.
        /// </summary>
        private const int FrameCapacity = 512;

        private static bool _enabled;
        /// <summary>
        /// _frames is allocated lazily by SampleFrame; _frameWrite is the next slot to overwrite
        /// and _frameCount is the number of valid samples, capped at FrameCapacity.
        /// </summary>
        private static float[] _frames;
        private static int _frameCount;
        private static int _frameWrite;
        /// <summary>
        /// Unscaled seconds accumulated since the last automatic report; it is set back to zero
        /// rather than reduced by the interval, so any overshoot past ReportInterval is discarded.
        /// </summary>
        private static float _reportElapsed;

        public static bool AutoReport = true;
        public static float ReportInterval = 5f;
        /// <summary>
        /// Stopwatch ticks per second, cached as a double for TicksToMs.
        /// </summary>
        private static readonly double StopwatchFrequency = System.Diagnostics.Stopwatch.Frequency;
        private static int _mainThreadId;

        /// <summary>
        /// Each duration measurement keeps a running sum of Stopwatch ticks, a call count and a
        /// maximum, and is only averaged and converted to milliseconds in BuildSummary; each depth
        /// keeps the latest reported value next to the largest seen.
        /// </summary>
        private static long _serializeTicks;
        private static int _serializeCount;
        private static long _serializeMaxTicks;
        private static long _sendTicks;
        private static int _sendCount;
        private static long _sendMaxTicks;
        private static long _waitTicks;
        private static int _waitCount;
        private static long _waitMaxTicks;
        private static int _sendErrors;
        private static int _inboundDepth;
        private static int _inboundDepthMax;
        private static int _inboundBytes;
        private static long _inboundOldestTicks;
        private static int _sendBufferBytes;
        /// <summary>
        /// Held in whole milliseconds rather than ticks, so BuildSummary prints it without
        /// conversion.
        /// </summary>
        private static long _sendBufferOldestMs;
        private static int _outboundDepth;
        private static int _outboundDepthMax;
        private static int _pendingDepth;
        private static int _pendingDepthMax;
        private static int _reliableDepth;
        private static int _reliableDepthMax;
        private static int _delivered;
        private static int _deliveredMaxFrame;
        private static int _mainActionDepth;
        private static int _mainActionDepthMax;
        private static int _mainActionsProcessed;
        private static int _mainActionsMaxFrame;
        private static long _actionDelayTicks;
        private static int _actionDelayCount;
        private static long _actionDelayMaxTicks;
        private static long _inboundDelayTicks;
        private static int _inboundDelayCount;
        private static long _inboundDelayMaxTicks;
        private static int _socketsOpened;
        private static int _socketsCloseRequested;
        private static int _socketsConnecting;
        private static int _socketsOpen;
        private static int _staleConnectAbandons;
        /// <summary>
        /// Mono heap size at the previous BuildSummary; zero means no summary has run yet, which
        /// makes the first monoDelta zero.
        /// </summary>
        private static long _gcAtLastReport;

        /// <summary>
        /// The getter returns false regardless of _enabled and the setter discards its value, so
        /// every guard below returns before touching any field.
        /// </summary>
        public static bool Enabled { get => false; set { } }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordSerialize(long ticks)
        {
            if (!Enabled) return;
            // Sum and count are each updated atomically but in separate steps; the maximum goes
            // through UpdateMax so concurrent callers cannot lower it.
            Interlocked.Add(ref _serializeTicks, ticks);
            Interlocked.Increment(ref _serializeCount);
            UpdateMax(ref _serializeMaxTicks, ticks);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordWireWait(long ticks)
        {
            if (!Enabled) return;
            Interlocked.Add(ref _waitTicks, ticks);
            Interlocked.Increment(ref _waitCount);
            UpdateMax(ref _waitMaxTicks, ticks);
        }

        /// <summary>
        /// The write duration counts toward the average and maximum whether or not it failed;
        /// failed writes also add one to writeErrors.
        /// </summary>
        public static void RecordWireWrite(long ticks, bool failed)
        {
            if (!Enabled) return;
            Interlocked.Add(ref _sendTicks, ticks);
            Interlocked.Increment(ref _sendCount);
            UpdateMax(ref _sendMaxTicks, ticks);
            if (failed) Interlocked.Increment(ref _sendErrors);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordInboundDepth(int depth)
        {
            if (!Enabled) return;
            // Depth is a snapshot, so it is overwritten instead of summed; only the maximum
            // carries over between calls.
            Volatile.Write(ref _inboundDepth, depth);
            UpdateMax(ref _inboundDepthMax, depth);
        }

        public static void RecordInboundQueue(int depth, int approxBytes, long oldestTimestamp)
        {
            if (!Enabled) return;
            RecordInboundDepth(depth);
            Volatile.Write(ref _inboundBytes, approxBytes);
            // oldestTimestamp is a Stopwatch timestamp and zero means nothing is queued, giving
            // age zero. With a frequency of 10,000,000 ticks per second, a timestamp taken
            // 5,000,000 ticks earlier gives an age that prints as 500 in inOldestMs.
            long oldestAge = oldestTimestamp == 0L ? 0L : System.Diagnostics.Stopwatch.GetTimestamp() - oldestTimestamp;
            // A timestamp later than the current one would give a negative age, which is clamped
            // to zero.
            if (oldestAge < 0L) oldestAge = 0L;
            Volatile.Write(ref _inboundOldestTicks, oldestAge);
        }

        public static void RecordSendBufferPressure(int count, double oldestAgeSeconds, int approxBytes)
        {
            if (!Enabled) return;
            // Shares _reliableDepth and its maximum with RecordPending, so whichever of the two
            // ran last sets the value printed as reliable.
            Volatile.Write(ref _reliableDepth, count);
            UpdateMax(ref _reliableDepthMax, count);
            Volatile.Write(ref _sendBufferBytes, approxBytes);
            // Non-positive ages map to zero; other ages are truncated to whole milliseconds, so
            // 0.0125 seconds becomes 12.
            long oldestMs = oldestAgeSeconds <= 0d ? 0L : (long)(oldestAgeSeconds * 1000d);
            Volatile.Write(ref _sendBufferOldestMs, oldestMs);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordOutboundDepth(int depth)
        {
            if (!Enabled) return;
            Volatile.Write(ref _outboundDepth, depth);
            UpdateMax(ref _outboundDepthMax, depth);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordPending(int pending, int reliableBuffered)
        {
            if (!Enabled) return;
            Volatile.Write(ref _pendingDepth, pending);
            Volatile.Write(ref _reliableDepth, reliableBuffered);
            UpdateMax(ref _pendingDepthMax, pending);
            UpdateMax(ref _reliableDepthMax, reliableBuffered);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordMainActionDepth(int depth)
        {
            if (!Enabled) return;
            Volatile.Write(ref _mainActionDepth, depth);
            UpdateMax(ref _mainActionDepthMax, depth);
        }

        public static void RecordMainActionsProcessed(int count)
        {
            // Zero or negative counts are ignored; the total grows by count and the largest single
            // call's count is kept as actionFrame.
            if (!Enabled || count <= 0) return;
            Interlocked.Add(ref _mainActionsProcessed, count);
            UpdateMax(ref _mainActionsMaxFrame, count);
        }

        public static void RecordActionDelay(long ticks)
        {
            // Non-positive delays are dropped entirely, so they change neither the sum nor the
            // count the average divides by.
            if (!Enabled || ticks <= 0L) return;
            Interlocked.Add(ref _actionDelayTicks, ticks);
            Interlocked.Increment(ref _actionDelayCount);
            UpdateMax(ref _actionDelayMaxTicks, ticks);
        }

        public static void RecordInboundDelay(long ticks)
        {
            if (!Enabled || ticks <= 0L) return;
            Interlocked.Add(ref _inboundDelayTicks, ticks);
            Interlocked.Increment(ref _inboundDelayCount);
            UpdateMax(ref _inboundDelayMaxTicks, ticks);
        }

        public static void RecordDelivered(int count)
        {
            // Follows the same rule as RecordMainActionsProcessed: the running total grows and the
            // largest single count becomes deliveredMaxFrame.
            if (!Enabled || count <= 0) return;
            Interlocked.Add(ref _delivered, count);
            UpdateMax(ref _deliveredMaxFrame, count);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void SocketOpened()
        {
            if (!Enabled) return;
            Interlocked.Increment(ref _socketsOpened);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RecordStaleConnectAbandon()
        {
            if (!Enabled) return;
            Interlocked.Increment(ref _staleConnectAbandons);
        }

        /// <summary>
        /// Overwrites both gauges with the caller's current tallies instead of adjusting them,
        /// unlike the opened and close-requested counters, which only increase.
        /// </summary>
        public static void RecordSocketCounts(int connecting, int open)
        {
            if (!Enabled) return;
            Volatile.Write(ref _socketsConnecting, connecting);
            Volatile.Write(ref _socketsOpen, open);
        }

        public static void SocketCloseRequested()
        {
            if (!Enabled) return;
            Interlocked.Increment(ref _socketsCloseRequested);
        }

        // ---- per-frame ------------------------------------------------------

        public static void SampleFrame(float unscaledDelta)
        {
            if (!Enabled) return;

            // The buffer is created on the first sample, so nothing is allocated until sampling
            // actually runs.
            if (_frames == null) _frames = new float[FrameCapacity];
            _frames[_frameWrite] = unscaledDelta;
            // Advances the write index with wraparound: after slot 511 it returns to 0.
            _frameWrite = (_frameWrite + 1) % FrameCapacity;
            if (_frameCount < FrameCapacity) _frameCount++;

            if (!AutoReport) return;
            _reportElapsed += unscaledDelta;
            // With ReportInterval 5 and frame deltas of about 0.0167 seconds, a report is logged
            // roughly every 300 frames.
            if (_reportElapsed < ReportInterval) return;
            _reportElapsed = 0f;
            SelvoroLog.Warning(BuildSummary());
        }

        public static string BuildSummary()
        {
            if (!Enabled) return "[SocketPerf] disabled";

            // Percentiles are taken from a sorted copy, leaving the ring buffer in write order.
            int count = _frameCount;
            float p95 = 0f, p99 = 0f;
            if (count > 0 && _frames != null)
            {
                var sorted = new float[count];
                // Buffer is not guaranteed full, copy only the recorded prefix
                // or the wrapped array. Order does not matter for percentiles.
                if (count < FrameCapacity) System.Array.Copy(_frames, sorted, count);
                else System.Array.Copy(_frames, sorted, count);
                System.Array.Sort(sorted);
                // The index is the truncated rank, e.g. 200 samples give index 190 for p95 and 198
                // for p99, and a single sample gives index 0; the clamp bounds it to the array,
                // and seconds are scaled to milliseconds.
                p95 = sorted[Mathf.Clamp((int)(count * 0.95f), 0, count - 1)] * 1000f;
                p99 = sorted[Mathf.Clamp((int)(count * 0.99f), 0, count - 1)] * 1000f;
            }

            // Profiler.GetMonoUsedSizeLong returns bytes currently used on the Mono heap; the
            // delta against the previous summary can be negative after a garbage collection.
            long mono = Profiler.GetMonoUsedSizeLong();
            long gcDelta = _gcAtLastReport == 0 ? 0L : mono - _gcAtLastReport;
            _gcAtLastReport = mono;

            // Each average falls back to zero when its count is zero, so an unused measurement
            // never divides by zero.
            int serializeCount = Volatile.Read(ref _serializeCount);
            int sendCount = Volatile.Read(ref _sendCount);
            int waitCount = Volatile.Read(ref _waitCount);
            int actionDelayCount = Volatile.Read(ref _actionDelayCount);
            int inboundDelayCount = Volatile.Read(ref _inboundDelayCount);
            double actionDelayAverage = actionDelayCount == 0 ? 0d :
                TicksToMs(Volatile.Read(ref _actionDelayTicks)) / actionDelayCount;
            double inboundDelayAverage = inboundDelayCount == 0 ? 0d :
                TicksToMs(Volatile.Read(ref _inboundDelayTicks)) / inboundDelayCount;
            double serializeAverage = serializeCount == 0 ? 0d :
                TicksToMs(Volatile.Read(ref _serializeTicks)) / serializeCount;
            double sendAverage = sendCount == 0 ? 0d :
                TicksToMs(Volatile.Read(ref _sendTicks)) / sendCount;
            double waitAverage = waitCount == 0 ? 0d :
                TicksToMs(Volatile.Read(ref _waitTicks)) / waitCount;
            // Joins every counter into one space-separated key=value line; durations print with
            // three decimals, frame percentiles with two and inOldestMs with none.
            return $"[SocketPerf] serializeAvgMs={serializeAverage:F3}" +
                $" serializeMaxMs={TicksToMs(Volatile.Read(ref _serializeMaxTicks)):F3}" +
                $" waitAvgMs={waitAverage:F3}" +
                $" waitMaxMs={TicksToMs(Volatile.Read(ref _waitMaxTicks)):F3}" +
                $" writeAvgMs={sendAverage:F3}" +
                $" writeMaxMs={TicksToMs(Volatile.Read(ref _sendMaxTicks)):F3}" +
                $" writeErrors={Volatile.Read(ref _sendErrors)}" +
                $" inDepth={Volatile.Read(ref _inboundDepth)}" +
                $" inMax={Volatile.Read(ref _inboundDepthMax)}" +
                $" inBytes={Volatile.Read(ref _inboundBytes)}" +
                $" inOldestMs={TicksToMs(Volatile.Read(ref _inboundOldestTicks)):F0}" +
                $" sendBufferBytes={Volatile.Read(ref _sendBufferBytes)}" +
                $" sendBufferOldestMs={Volatile.Read(ref _sendBufferOldestMs)}" +
                $" actionDepth={Volatile.Read(ref _mainActionDepth)}" +
                $" actionMax={Volatile.Read(ref _mainActionDepthMax)}" +
                $" actionFrame={Volatile.Read(ref _mainActionsMaxFrame)}" +
                $" actionDelayAvgMs={actionDelayAverage:F3}" +
                $" actionDelayMaxMs={TicksToMs(Volatile.Read(ref _actionDelayMaxTicks)):F3}" +
                $" inboundDelayAvgMs={inboundDelayAverage:F3}" +
                $" inboundDelayMaxMs={TicksToMs(Volatile.Read(ref _inboundDelayMaxTicks)):F3}" +
                $" outDepth={Volatile.Read(ref _outboundDepth)} outMax={Volatile.Read(ref _outboundDepthMax)}" +
                $" pending={Volatile.Read(ref _pendingDepth)} pendingMax={Volatile.Read(ref _pendingDepthMax)}" +
                $" reliable={Volatile.Read(ref _reliableDepth)} reliableMax={Volatile.Read(ref _reliableDepthMax)}" +
                $" delivered={Volatile.Read(ref _delivered)} deliveredMaxFrame={Volatile.Read(ref _deliveredMaxFrame)}" +
                $" socketsOpened={Volatile.Read(ref _socketsOpened)}" +
                $" socketsCloseRequested={Volatile.Read(ref _socketsCloseRequested)}" +
                $" socketsConnecting={Volatile.Read(ref _socketsConnecting)}" +
                $" socketsOpen={Volatile.Read(ref _socketsOpen)}" +
                $" staleConnectAbandons={Volatile.Read(ref _staleConnectAbandons)}" +
                $" frameP95Ms={p95:F2} frameP99Ms={p99:F2}" +
                $" monoBytes={mono} monoDelta={gcDelta}" +
                $" mainThread={_mainThreadId}";
        }

        /// <summary>
        /// Raises target to value only when value is larger: it reads the current maximum, returns
        /// if that is already at least value, and otherwise tries a compare-exchange, retrying when
        /// another thread changed target in between, so a concurrent larger value is never replaced
        /// by a smaller one.
        /// </summary>
        private static void UpdateMax(ref int target, int value)
        {
            int observed;
            do
            {
                observed = Volatile.Read(ref target);
                if (value <= observed) return;
            } while (Interlocked.CompareExchange(ref target, value, observed) != observed);
        }

        /// <summary>
        /// Same compare-exchange loop for 64-bit fields.
        /// </summary>
        private static void UpdateMax(ref long target, long value)
        {
            long observed;
            do
            {
                observed = Volatile.Read(ref target);
                if (value <= observed) return;
            } while (Interlocked.CompareExchange(ref target, value, observed) != observed);
        }

        /// <summary>
        /// Converts Stopwatch ticks to milliseconds: with a frequency of 10,000,000, 25,000 ticks
        /// become 2.5 ms.
        /// </summary>
        private static double TicksToMs(long ticks) => ticks * 1000d / StopwatchFrequency;
    }
}

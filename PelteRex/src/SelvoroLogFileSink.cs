using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

// Internal disk plumbing for the game's single richtext log file (SelvoroLog_*.txt).
// This is NOT the developer logging surface -- code calls SelvoroLog / Debug.Log, which
// SelvoroLogSystem captures and hands to this writer once per line.
//
// Properties held deliberately:
//   - One background thread owns every StreamWriter, so Debug.Log from any thread never
//     blocks on file IO and two lines can never interleave inside one file.
//     SelvoroLogSystem.WriteToFile sits on the shared Unity log path (every Debug.Log and Unity
//     internal error funnels through it), so writes are an enqueue; the tradeoff is that the
//     last lines before a hard crash live on the writer thread, flushed by Shutdown/Flush/Pause/Focus.
//   - The file name is derived from the append date, never a header written once at boot,
//     so a multi-day session can't mislabel its tail. A session that crosses midnight
//     continues into the new day's file with a continuation marker.
//   - The size and retention caps are owned design: per-day byte budget with a notice on
//     overflow, and old files are deleted by the canonical SelvoroLog_ prefix so unrelated
//     XML/PlayerLog files in the same folder are never swept.
//   - The size cap is enforced against the estimated on-disk bytes, not the string's UTF-16
//     length (an em dash or emoji is one char but 3-4 UTF-8 bytes).
//
// Line breaks are written as "\n", never Environment.NewLine.
internal sealed class SelvoroLogFileSink : IDisposable
{
    /// <summary>
    /// The notice is written once per file, after which _capped blocks every later line until a new
    /// day's file opens.
    /// </summary>
    const string CapNotice = "[SelvoroLogSystem] Daily size cap reached; further lines for this file are dropped.\n";

    /// <summary>
    /// false means no byte order mark, so appending to an existing file never inserts a BOM in the
    /// middle.
    /// </summary>
    static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

    // Producers (any thread) -> queue -> single writer thread.
    // The queue is unbounded: enqueue never blocks, and the writer drains continuously, so
    // depth stays small in practice. A flush bursts in while the game keeps logging is a
    // transient grow-then-drain, not a leak; the writer empties it on every wakeup.
    readonly ConcurrentQueue<PendingLine> _queue = new ConcurrentQueue<PendingLine>();
    /// <summary>
    /// AutoResetEvent collapses many Sets into one wakeup; that is fine because Drain empties the
    /// whole queue each time.
    /// </summary>
    readonly AutoResetEvent _wake = new AutoResetEvent(false);
    readonly object _gate = new object();          // guards the writer and file open/close

    Thread _thread;
    StreamWriter _writer;
    string _directory;
    string _sessionId;
    long _maxBytes;                // 0 or negative = unlimited
    long _bytes;                   // estimated UTF-8 bytes written to the open file (writer thread only)
    DateTime _openDate;
    volatile string _path;         // current file (volatile: read by main thread)
    volatile bool _capped;         // today's file hit the size cap
    volatile bool _stop;
    /// <summary>
    /// Written only through Interlocked and read through Volatile, so 0 means open and 1 means shut
    /// down.
    /// </summary>
    int _closed;                   // first Shutdown wins, so a late one can't re-Set _wake into a disposed handle

    // One unit of writer-thread work: a line to append, or a marker that signals once
    // the writer has drained everything queued before it (Flush barrier).
    sealed class PendingLine
    {
        public string Text;
        public ManualResetEventSlim Done;   // null = just a flush marker
    }

    // The file path is back for crash dumps, telemetry, and the debug screens that point
    // at where logs live. It can roll over at midnight, so always read the current value.
    public string CurrentPath => _path;

    // True once today's file hit the size cap; the caller warns the user on launch.
    public bool IsAtCap => _capped;

    /// <summary>
    /// Open today's file so <see cref="CurrentPath"/> is available immediately, then start
    /// the writer thread. Returns the path so boot can log it once.
    /// </summary>
    public string Start(string directory, long maxDailyBytes, string sessionId)
    {
        _directory = directory;
        _maxBytes = maxDailyBytes;
        _sessionId = sessionId ?? string.Empty;

        // Open the day's file up front (we are still on the main thread here) so CurrentPath
        // is real and the size-cap decision is made before any producer thread logs.
        lock (_gate)
        {
            // Open can throw here, for example on a locked or unwritable file; the caller catches
            // it and disposes the sink.
            Open(DateTime.Now);
        }

        _thread = new Thread(Loop)
        {
            IsBackground = true,
            Name = "SelvoroLogFile"
        };
        _thread.Start();
        // The value is null if Open returned early because _stop was set.
        return _path;
    }

    /// <summary>
    /// Enqueue a fully-formatted line (including its trailing newline). Safe from any
    /// thread; never blocks on the file. When <paramref name="waitForFlush"/> is true the
    /// caller blocks until the line is actually on disk -- used for the session header so
    /// it is guaranteed before the first normal log line.
    /// </summary>
    public void Write(string text, bool waitForFlush)
    {
        // An empty text is dropped because Drain would treat it as a bare flush marker.
        if (string.IsNullOrEmpty(text) || Volatile.Read(ref _closed) == 1)
        {
            return;
        }

        ManualResetEventSlim done = waitForFlush ? new ManualResetEventSlim(false) : null;
        _queue.Enqueue(new PendingLine { Text = text, Done = done });
        // Set is called after Enqueue, so the writer can never wake, find the queue empty, and
        // miss this line.
        _wake.Set();

        if (done == null)
        {
            return;
        }

        try
        {
            // Bounded: if the writer is wedged, don't hang a caller on a log line.
            done.Wait(2000);
        }
        finally
        {
            // If the wait timed out, the writer may still Set this disposed handle; Drain catches
            // the ObjectDisposedException.
            done.Dispose();
        }
    }

    /// <summary>
    /// Block until every line queued so far is on disk. Called on pause/focus loss so a
    /// mobile OS kill right after backgrounding doesn't drop the tail.
    /// </summary>
    public void Flush(int timeoutMs)
    {
        // Before Start there is no thread to release the marker, so waiting would always run to
        // the full timeout.
        if (_thread == null)
        {
            return;
        }

        using (ManualResetEventSlim wait = new ManualResetEventSlim(false))
        {
            _queue.Enqueue(new PendingLine { Done = wait });
            _wake.Set();
            // Clamped to at least 1 ms, so 0 or a negative timeout never turns into an infinite
            // wait.
            wait.Wait(Math.Max(1, timeoutMs));
        }
    }

    /// <summary>
    /// Stop the writer thread, flush, and close the file. Call exactly once from
    /// OnApplicationQuit. After this, Write is a no-op (lines can still reach
    /// Application.logMessageReceived during teardown).
    /// </summary>
    public void Shutdown(int timeoutMs)
    {
        // Only the first caller gets past this, so Dispose after Shutdown does nothing.
        if (Interlocked.Exchange(ref _closed, 1) == 1)
        {
            return;
        }

        Flush(timeoutMs);
        // The stop flag is set after the Flush barrier, so lines queued before Shutdown are
        // written before Append starts ignoring them.
        _stop = true;
        _wake.Set();

        if (_thread != null && _thread.IsAlive)
        {
            // If Join times out the thread is still alive; the lock makes CloseWriter wait until
            // any Drain in progress finishes.
            _thread.Join(Math.Max(1, timeoutMs));
        }

        lock (_gate)
        {
            CloseWriter();
        }
    }

    public void Dispose()
    {
        Shutdown(500);
    }

    // The single writer thread. Serializes every append, flush barrier, and file
    // open/switch, so producers enqueue without contending on a file gate.
    void Loop()
    {
        try
        {
            while (true)
            {
                _wake.WaitOne();
                Drain();
                // Exits only when stop is set and the queue is empty, so a wake between the Drain
                // and this check still gets served.
                if (_stop && _queue.IsEmpty)
                {
                    break;
                }
            }
        }
        catch
        {
            // Writer thread must not throw into the game process.
        }
        finally
        {
            lock (_gate)
            {
                CloseWriter();
            }
        }
    }

    void Drain()
    {
        lock (_gate)
        {
            // Waiters are gathered and released only after the writer Flush, so a released Write
            // or Flush is already past the buffer.
            List<ManualResetEventSlim> flushed = new List<ManualResetEventSlim>(4);

            while (_queue.TryDequeue(out PendingLine p))
            {
                if (!string.IsNullOrEmpty(p.Text))
                {
                    Append(p.Text);
                }

                if (p.Done != null)
                {
                    // Release after the flush below so "done" means "flushed".
                    flushed.Add(p.Done);
                }
            }

            try
            {
                _writer?.Flush();
            }
            catch
            {
                // Disk full or media gone; keep running, next Append retries.
            }

            for (int i = 0; i < flushed.Count; i++)
            {
                try
                {
                    flushed[i].Set();
                }
                catch (ObjectDisposedException)
                {
                    // Producer already timed out and disposed its handle.
                }
            }
        }
    }

    void Append(string text)
    {
        try
        {
            if (_stop)
            {
                return;
            }

            DateTime now = DateTime.Now;
            // Rotation is checked on every line, so the first line after midnight is the one that
            // switches files.
            if (_writer != null && now.Date != _openDate)
            {
                // Midnight crossing: the writer thread is the only place that rotates,
                // so no producer can be mid-write while we do it.
                Rotate(now);
            }
            else if (_writer == null)
            {
                Open(now);
            }

            // A null writer here means Open failed or was skipped; the line is dropped and the
            // next Append tries again.
            if (_writer == null || _capped)
            {
                return;
            }

            // Cap on estimated on-disk bytes, not string length: a long stack trace or a
            // non-ASCII message can far exceed its char count when encoded as UTF-8.
            int lineBytes = Utf8.GetByteCount(text);
            // Example: with an 8 MB cap (8,388,608 bytes) and 8,388,000 already written, a
            // 700-byte line trips the cap. The notice is written even though it goes past the
            // limit.
            if (_maxBytes > 0 && _bytes + lineBytes > _maxBytes)
            {
                _writer.Write(CapNotice);
                _bytes += Utf8.GetByteCount(CapNotice);
                _capped = true;
                return;
            }

            _writer.Write(text);
            _bytes += lineBytes;
        }
        catch
        {
            // One bad write must not stop future logging. Drop the handle so Open
            // retries cleanly on the next line (covers deleted drive, full disk).
            CloseWriter();
        }
    }

    /// <summary>
    /// Called only from Append on the writer thread, while _gate is held by Drain.
    /// </summary>
    void Rotate(DateTime now)
    {
        CloseWriter();

        // Fresh caps for the new day.
        _capped = false;
        _bytes = 0;
        Open(now);

        // A file that an earlier run already filled past the cap gets no continuation marker.
        if (_writer == null || _capped)
        {
            return;
        }

        string marker = "\n|  Continued session " + _sessionId +
                        " after midnight " + now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\n\n";
        _writer.Write(marker);
        _bytes += Utf8.GetByteCount(marker);
    }

    // Runs under _gate, so no two Opens race.
    void Open(DateTime now)
    {
        // If Stop won the race it already disposed the last writer and will join this thread
        // without re-closing. Opening here would have nothing left to close the handle: the file
        // sits locked until the OS reclaims it, breaking cleanup and Editor compile/reload.
        if (_stop)
        {
            return;
        }

        // Setting _openDate before the FileStream is created means a failed open still records the
        // day, but _writer stays null so Append retries.
        _openDate = now.Date;
        _path = Path.Combine(_directory, "SelvoroLog_" + now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".txt");

        bool existed = File.Exists(_path);

        var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.Read);

        _writer = new StreamWriter(stream, Utf8) { AutoFlush = false };
        // Counting the existing length keeps the daily cap across restarts on the same day.
        _bytes = existed ? stream.Length : 0;   // appending after a restart counts the existing bytes

        // Open never clears _capped; only Rotate resets it.
        if (_maxBytes > 0 && _bytes >= _maxBytes)
        {
            // Already at/over cap from an earlier run today; don't grow further.
            _capped = true;
        }
    }

    void CloseWriter()
    {
        try
        {
            _writer?.Flush();
        }
        catch { }

        try
        {
            _writer?.Dispose();
        }
        catch { }

        // Nulling the writer is what makes Append call Open again on the next line.
        _writer = null;
    }
}

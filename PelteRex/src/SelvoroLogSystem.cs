using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

[DisallowMultipleComponent]
public class SelvoroLogSystem : MonoBehaviour
{
    public static SelvoroLogSystem Instance { get; private set; }

    [Header("Capture")]
    [Tooltip("Effective values come from Resources/SelvoroLogSettings. Scene overrides are ignored.")]
    public bool CaptureAllUnityLogs = true;
    // Mirrors settings.saveToFile.
    [Tooltip("Persist logs to a daily rolling text file.")]
    public bool SaveToFile = true;
    [Tooltip("Echo the captured log to the in-game console UI.")]
    public bool ShowInGame = true;

    [Header("Capacity")]
    [Tooltip("Max logs kept in memory for the in-game console (oldest gets trimmed).")]
    public int MaxInMemoryLogs = 200;

    [Header("Retention")]
    [Tooltip("Log files older than this many days are deleted on startup.")]
    [Range(1, 365)]
    public int RetentionDays = 7;

    public readonly List<LogEntry> LogHistory = new List<LogEntry>();

    // Boot stays synchronous: the settings singleton, in-memory console, and
    // Application.logMessageReceived subscription must be live before the first scene
    // logs. Only the file append moves off the caller thread (see SelvoroLogFileSink).
    string _logFilePath;
    string _sessionId;
    SelvoroLogSettings _settings;
    SelvoroLogFileSink _sink;

    // Application.logMessageReceived can fire on a non-main thread (asset loading,
    // networking). Surface that thread's log lines by queuing them here and draining on the
    // main thread in Update, avoiding marshalling onto managed structures touched by Unity UI.
    // ConcurrentQueue is lock-free on the producer side; cheap for an in-game console used in dev.
    readonly ConcurrentQueue<LogEntry> _pending = new ConcurrentQueue<LogEntry>();

    // ---------------------------------------------------------------
    // Auto-initializer: creates this singleton before the first scene runs,
    // without any prefab reference.
    // ---------------------------------------------------------------
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap()
    {
        if (Instance != null)
            return;

        GameObject go = new GameObject("[SelvoroLogSystem]");
        DontDestroyOnLoad(go);
        go.AddComponent<SelvoroLogSystem>();
    }

    void Awake()
    {
        // Destroy only this component, not the shared GameObject.
        if (Instance != null && Instance != this)
        {
            // Only the duplicate component is removed; any other components on its GameObject are
            // left alone.
            Destroy(this);
            return;
        }

        Instance = this;

        // Resources/SelvoroLogSettings.asset is the single source of truth. The scene's flags
        // above are overridden by whatever the asset says; the asset is auto-discovered via
        // Resources so prefab or field wiring can never disable the lifecycle.
        ApplySettings(SelvoroLogSettings.Current);

        // When the master switch is off, no sink is created and nothing is subscribed, and
        // _sessionId stays null.
        if (!_settings.systemEnabled)
        {
            // Master off: drop stack traces for Log and Warning;
            // CaptureAllUnityLogs is already off, so nothing subscribes.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
            return;
        }

        // Per-session id lets a tail of concatenated logs distinguish reboots.
        _sessionId = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        if (SaveToFile)
        {
            string logsDir = Path.Combine(Application.persistentDataPath, "SelvoroLogs");
            try
            {
                if (!Directory.Exists(logsDir))
                {
                    Directory.CreateDirectory(logsDir);
                }

                // Cleanup runs before the sink opens today's file, and today's file is always
                // newer than the cutoff, so it is never deleted.
                CleanupOldLogs(logsDir);
                _sink = new SelvoroLogFileSink();
                _logFilePath = _sink.Start(logsDir, _settings.MaxDailyBytes, _sessionId);

                if (_sink.IsAtCap)
                {
                    Debug.LogWarning($"[{nameof(SelvoroLogSystem)}] Today's log file is already at the size cap. New lines are dropped until tomorrow.");
                }
                else
                {
                    // The header is skipped when the file is already capped, since it would be
                    // dropped anyway.
                    WriteSessionHeader();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[{nameof(SelvoroLogSystem)}] File init failed: {e.Message}");
                // Dispose runs Shutdown, which stops a thread that may have started before a later
                // step threw.
                _sink?.Dispose();
                _sink = null;
                _logFilePath = null;
            }
        }

        // The threaded event also fires for main-thread logs; this handler must only enqueue and
        // hand off to the sink.
        Application.logMessageReceivedThreaded += OnLogReceived;
        // This line goes through OnLogReceived itself, so it becomes the first entry after the
        // header.
        Debug.Log($"<color=lime>[{nameof(SelvoroLogSystem)}]</color> Initialized | Session: <color=cyan>{_sessionId}</color> | File: {(_logFilePath ?? "<disabled>")}");
    }

    void OnDestroy()
    {
        if (Instance != this)
        {
            return;
        }

        StopCapture();
        Instance = null;
    }

    void OnApplicationPause(bool paused)
    {
        // Push the tail to disk before a mobile OS may kill the process.
        if (paused && Instance == this)
        {
            _sink?.Flush(2000);
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // In the Editor this is skipped, presumably because focus switches there are frequent;
        // pause still flushes.
        if (!hasFocus && !Application.isEditor && Instance == this)
        {
            _sink?.Flush(500);
        }
    }

    void OnApplicationQuit()
    {
        if (Instance != this)
        {
            return;
        }

        StopCapture();
    }

    // Stops capture and closes the file; calls the sink directly so the writer thread is
    // already stopped by the time Editor compile/reload OnDestroy runs.
    void StopCapture()
    {
        // Unsubscribing before Shutdown stops new lines arriving as the sink closes; any that race
        // in become no-ops because Write checks _closed.
        Application.logMessageReceivedThreaded -= OnLogReceived;
        _sink?.Shutdown(2000);
        _sink = null;
    }

    void Update()
    {
        // Drain threaded log entries on the main thread so the in-game console's
        // managed structures never race with Unity UI rendering.
        while (_pending.TryDequeue(out LogEntry entry))
        {
            // Entries are dequeued even when ShowInGame is off, so _pending never grows.
            if (ShowInGame)
            {
                LogHistory.Add(entry);
                // Trimming removes from the front, which keeps the newest MaxInMemoryLogs entries.
                if (LogHistory.Count > MaxInMemoryLogs)
                {
                    int removeCount = LogHistory.Count - MaxInMemoryLogs;
                    LogHistory.RemoveRange(0, removeCount);
                }
            }
        }
    }

    void OnLogReceived(string condition, string stackTrace, LogType type)
    {
        // A log arriving after Destroy/quit must not re-write the file or re-subscribe.
        if (!CaptureAllUnityLogs || _settings == null || !_settings.systemEnabled)
        {
            return;
        }

        // Empty messages are dropped before filtering, so they never reach the file or the
        // console.
        if (string.IsNullOrEmpty(condition))
            return;

        // Reuse the Unity log type for the minimum-level filter; the format-mode classification
        // is handled separately by SelvoroLog itself.
        if (!_settings.Allows(SelvoroLogSettings.FromUnity(type)))
        {
            return;
        }

        LogEntry entry = new LogEntry
        {
            message = condition,
            stackTrace = stackTrace ?? string.Empty,
            type = type,
            timestamp = DateTime.Now,
            formattedMessage = $"[{DateTime.Now:HH:mm:ss.fff}] [{type}] {condition}"
        };

        _pending.Enqueue(entry);

        if (SaveToFile && _sink != null)
        {
            WriteToFile(entry);
        }
    }

    void CleanupOldLogs(string logsDir)
    {
        try
        {
            string[] files = Directory.GetFiles(logsDir, "SelvoroLog_*.txt");
            // Example: with RetentionDays 7 and today 10 Jan, files dated 2 Jan and earlier are
            // deleted, and 3 Jan is kept.
            DateTime cutoff = DateTime.Now.Date.AddDays(-RetentionDays);
            int deleted = 0;

            foreach (string f in files)
            {
                try
                {
                    // Verify the canonical naming so unrelated logs in the namespace aren't pruned.
                    if (FileDate(f) < cutoff)
                    {
                        File.Delete(f);
                        deleted++;
                    }
                }
                catch
                {
                    // File age/parse failure on a single file is non-fatal; move on.
                }
            }

            if (deleted > 0)
            {
                Debug.Log($"<color=yellow>[{nameof(SelvoroLogSystem)}]</color> Cleaned up {deleted} old log file(s).");
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[{nameof(SelvoroLogSystem)}] Cleanup error: {e.Message}");
        }
    }

    void WriteSessionHeader()
    {
        try
        {
            string header =
                $"\n\n+============================================================+\n" +
                $"|  Session Started : {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                $"|  Session ID      : {_sessionId}\n" +
                $"|  Platform        : {Application.platform}\n" +
                $"|  Unity Version   : {Application.unityVersion}\n" +
                $"|  Device Model    : {SystemInfo.deviceModel}\n" +
                $"|  System Memory   : {SystemInfo.systemMemorySize} MB\n" +
                $"|  Graphics        : {SystemInfo.graphicsDeviceName}\n" +
                $"+============================================================+\n\n";

            // Sync: this must be the first thing in a fresh file, ahead of queued log lines.
            _sink?.Write(header, true);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[{nameof(SelvoroLogSystem)}] WriteSessionHeader failed: {e.Message}");
        }
    }

    void WriteToFile(LogEntry entry)
    {
        if (_sink == null || entry == null)
        {
            return;
        }

        try
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
            sb.Append(entry.formattedMessage).Append('\n');

            // Full trace only when the format wants it: file-only, in-game console untouched.
            if (_settings != null && _settings.IncludeStack(entry.type) && !string.IsNullOrEmpty(entry.stackTrace))
            {
                sb.Append(entry.stackTrace).Append('\n');
            }

            // Every entry ends with a separator line, even when no stack trace follows.
            sb.Append("--------------------------------------------------\n");
            _sink.Write(sb.ToString(), false);
        }
        catch
        {
            // Swallow per-line failures so one bad message can't terminate the whole logging path.
        }
    }

    // Pull every effective value out of the asset.
    void ApplySettings(SelvoroLogSettings settings)
    {
        // SelvoroLogSettings.Current never returns null, so _settings is always set after this.
        _settings = settings ?? SelvoroLogSettings.Current;
        SelvoroLogSettings.Use(_settings);

        bool masterOn = _settings.systemEnabled;
        CaptureAllUnityLogs = masterOn && _settings.captureUnityLogs;
        SaveToFile = masterOn && _settings.saveToFile;
        ShowInGame = masterOn && _settings.keepInMemory;
        // Clamped to at least 16 lines and 1 day even if the asset holds smaller values.
        MaxInMemoryLogs = Mathf.Max(16, _settings.maxInMemoryLogs);
        RetentionDays = Mathf.Max(1, _settings.retentionDays);
    }

    // Log files are named SelvoroLog_yyyy-MM-dd.txt; anything else falls back to its creation date.
    static DateTime FileDate(string path)
    {
        string name = Path.GetFileNameWithoutExtension(path);
        const string prefix = "SelvoroLog_";
        if (name != null && name.StartsWith(prefix, StringComparison.Ordinal) &&
            DateTime.TryParseExact(name.Substring(prefix.Length), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
        {
            return d.Date;
        }

        // Fall back to creation time for old names or any file in the namespace with odd naming.
        return File.GetCreationTime(path).Date;
    }

    // Public accessors so debug screens can consume the data without coupling to internals.
    public string GetLogFilePath()
    {
        // Sink knows the live file (rolls over at midnight); the boot reservation is only a
        // fallback for any path where the sink never opened.
        return _sink != null ? _sink.CurrentPath : _logFilePath;
    }

    public string GetSessionId()
    {
        return _sessionId;
    }

    public void ClearHistory()
    {
        LogHistory.Clear();
    }

    public List<LogEntry> GetLogHistory()
    {
        // Returns a shallow copy: the list is new, but the LogEntry objects are shared.
        return new List<LogEntry>(LogHistory);
    }

    [Serializable]
    public class LogEntry
    {
        public string message;
        public string stackTrace;
        public LogType type;
        public DateTime timestamp;
        public string formattedMessage;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Single source of truth for the Debug Log Format. Lives in exactly one asset at
///   Assets/Resources/SelvoroLogSettings.asset
/// Both the log format (<see cref="SelvoroLog"/>) and the file/console capture
/// (<see cref="SelvoroLogSystem"/>) read it. Resources auto-discovery keeps the system working
/// even when a scene never gets a prefab reference. If the asset is missing we fall back to an
/// in-memory instance with defaults and warn once.
/// </summary>
[CreateAssetMenu(fileName = SelvoroLogSettings.ResourceName, menuName = "Selvoro/Logging/Log Settings")]
public sealed class SelvoroLogSettings : ScriptableObject
{
    public const string ResourceName = "SelvoroLogSettings";

    // Null until the first lookup. The publicly-visible accessor falls back to a transient
    // defaults instance after logging a single warning, so callers never NRE.
    static SelvoroLogSettings _current;
    static bool _warnedMissing;

    /// <summary>The single effective settings asset. Never null.</summary>
    public static SelvoroLogSettings Current
    {
        get
        {
            // Unity's overloaded != also treats a destroyed asset as null, so a destroyed asset is
            // loaded again.
            if (_current != null)
            {
                return _current;
            }

            SelvoroLogSettings loaded = Resources.Load<SelvoroLogSettings>(ResourceName);
            if (loaded != null)
            {
                _current = loaded;
                return _current;
            }

            if (!_warnedMissing)
            {
                _warnedMissing = true;
                Debug.LogWarning($"[{nameof(SelvoroLogSettings)}] Resources/{ResourceName}.asset is missing. Using an in-memory default (system on, daily file, 7 days, 8 MB).");
            }

            // The fallback is cached, so Resources.Load is not retried once it has failed.
            _current = CreateInstance<SelvoroLogSettings>();
            // HideAndDontSave keeps the transient instance out of scene saves and out of unloads.
            _current.hideFlags = HideFlags.HideAndDontSave;
            return _current;
        }
    }

    /// <summary>
    /// Point the resolver at a specific asset (e.g. referenced from a scene field). Passing
    /// null keeps the existing resolution.
    /// </summary>
    public static void Use(SelvoroLogSettings settings)
    {
        if (settings != null)
        {
            _current = settings;
        }
    }

    /// <summary>True when a message at <paramref name="level"/> should pass the minimum-level slider.</summary>
    public bool Allows(SelvoroLogLevel level)
    {
        // Enum ordinals are the severity order, so the slider is a plain threshold.
        return level >= minimumLevel;
    }

    /// <summary>
    /// Map a Unity log type onto the richtext log model. Assert becomes Error and Exception
    /// becomes Error; the minimum-level filter must not drop native errors that the format
    /// classifies the same way Unity's console does.
    /// </summary>
    public static SelvoroLogLevel FromUnity(LogType type)
    {
        switch (type)
        {
            case LogType.Warning:
                return SelvoroLogLevel.Warning;
            case LogType.Error:
            case LogType.Assert:
            case LogType.Exception:
                return SelvoroLogLevel.Error;
            default:
                // Plain Log and any other type count as Verbose.
                return SelvoroLogLevel.Verbose;
        }
    }

    /// <summary>Per-day byte budget for the log file, or 0 for unlimited.</summary>
    public long MaxDailyBytes => maxDailyMegabytes > 0 ? (long)maxDailyMegabytes * 1024L * 1024L : 0L;

    /// <summary>Whether a captured Unity log should carry its stack trace into the file.</summary>
    public bool IncludeStack(LogType type)
    {
        switch (stackTraces)
        {
            case SelvoroLogStackTraces.ErrorsOnly:
                return type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
            case SelvoroLogStackTraces.All:
                return true;
            default:
                return false;
        }
    }

    [Tooltip("Master switch. Release builds force this off; Debug builds force it on.")]
    public bool systemEnabled = true;

    [Tooltip("Append a daily file under persistentDataPath/SelvoroLogs.")]
    public bool saveToFile = true;
    [Tooltip("Delete SelvoroLog_yyyy-MM-dd files older than this many days.")]
    [Range(1, 365)] public int retentionDays = 7;
    [Tooltip("Stop appending once today's file reaches this size. 0 = no cap.")]
    [Min(0)] public int maxDailyMegabytes = 8;
    [Tooltip("Stack traces written into the daily file.")]
    public SelvoroLogStackTraces stackTraces = SelvoroLogStackTraces.ErrorsOnly;

    [Tooltip("Subscribe to Application.logMessageReceived so Debug.Log is captured too.")]
    public bool captureUnityLogs = true;
    [Tooltip("Keep a trimmed in-memory history for the in-game console.")]
    public bool keepInMemory = true;
    [Tooltip("Oldest in-memory lines are dropped past this count.")]
    [Min(16)] public int maxInMemoryLogs = 200;

    [Tooltip("Drop messages below this level. Verbose keeps every Unity log.")]
    public SelvoroLogLevel minimumLevel;
}

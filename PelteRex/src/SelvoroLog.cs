using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine;

/// <summary>
/// Color-matched console helpers. Use these instead of Unity logs so assigned colors stick in the Editor console.
/// Every emit is gated by <see cref="EnableLogs"/>, which defaults to the settings asset. Set false anywhere to suppress all output.
/// Caller method and file name are auto-captured at compile time.
/// </summary>
public static class SelvoroLog
{
    /// <summary>
    /// Null means no explicit assignment yet, so the getter keeps following the settings asset;
    /// once set, the asset's systemEnabled is ignored for the rest of the process.
    /// </summary>
    static bool? _enableLogsOverride;

    /// <summary>Global on/off switch. Defaults to <see cref="SelvoroLogSettings.systemEnabled"/>; an explicit assignment overrides it.</summary>
    public static bool EnableLogs
    {
        get => _enableLogsOverride ?? SelvoroLogSettings.Current.systemEnabled;
        set => _enableLogsOverride = value;
    }

    // Both switches must allow the level: the global kill switch and this level's slider.
    static bool ShouldEmit(SelvoroLogLevel level)
    {
        // EnableLogs is checked first, so when it is false the settings asset is never touched for
        // the level check.
        return EnableLogs && SelvoroLogSettings.Current.Allows(level);
    }

    /// <summary>Verbose log (white).</summary>
    public static void Log(object message, object context = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        // The check runs before BuildSource and string interpolation, so a filtered call costs no
        // formatting.
        if (!ShouldEmit(SelvoroLogLevel.Verbose)) return;
        string src = BuildSource(file, member, line);
        Debug.Log($"<color=white>[LOG][{src}]</color> {message}", AsUnityObject(context));
    }

    /// <summary>Verbose success log (lime green).</summary>
    public static void Success(object message, object context = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        if (!ShouldEmit(SelvoroLogLevel.Verbose)) return;
        string src = BuildSource(file, member, line);
        Debug.Log($"<color=lime>[SUCCESS][{src}]</color> {message}", AsUnityObject(context));
    }

    /// <summary>Info log (light blue).</summary>
    public static void Info(object message, object context = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        if (!ShouldEmit(SelvoroLogLevel.Info)) return;
        string src = BuildSource(file, member, line);
        Debug.Log($"<color=#00bfff>[INFO][{src}]</color> {message}", AsUnityObject(context));
    }

    /// <summary>Warning log (yellow).</summary>
    public static void Warning(object message, object context = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        if (!ShouldEmit(SelvoroLogLevel.Warning)) return;
        string src = BuildSource(file, member, line);
        Debug.LogWarning($"<color=yellow>[WARNING][{src}]</color> {message}", AsUnityObject(context));
    }

    /// <summary>Error log (red).</summary>
    public static void Error(object message, object context = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        if (!ShouldEmit(SelvoroLogLevel.Error)) return;
        string src = BuildSource(file, member, line);
        Debug.LogError($"<color=red>[ERROR][{src}]</color> {message}", AsUnityObject(context));
    }

    /// <summary>Verbose custom colored log.</summary>
    public static void LogColor(object message, Color? color = null, object reference = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        if (!ShouldEmit(SelvoroLogLevel.Verbose)) return;
        // Without a color the tag is orange (1, 0.65, 0); ToHtmlStringRGB drops alpha, so a
        // transparent color still prints opaque.
        string hex = ColorUtility.ToHtmlStringRGB(color ?? new Color(1f, 0.65f, 0f));
        string src = BuildSource(file, member, line);
        // A non-null reference is both printed via ToString and, if it is a UnityEngine.Object,
        // attached as the console context.
        string refTag = reference != null ? $"{reference} -> " : string.Empty;
        Debug.Log($"<color=#{hex}>[LOG][{src}]</color> {refTag}{message}", AsUnityObject(reference));
    }

    /// <summary>Assertion log; only emitted when UNITY_ASSERTIONS is defined.</summary>
    public static void Assertion(object message, object context = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        // Assertions share the Error threshold, so raising the minimum level above Error hides
        // them too.
        if (!ShouldEmit(SelvoroLogLevel.Error)) return;
        string src = BuildSource(file, member, line);
        Debug.LogAssertion($"<color=red>[ASSERT FAILED][{src}]</color> {message}", AsUnityObject(context));
    }

    /// <summary>
    /// Example: file "C:/x/Player.cs", member "Jump", line 42 gives "Player.Jump:42". An empty path
    /// gives "unknown.Jump:42".
    /// </summary>
    static string BuildSource(string file, string member, int line)
    {
        string name = string.IsNullOrEmpty(file) ? "unknown" : Path.GetFileNameWithoutExtension(file);
        return $"{name}.{member}:{line}";
    }

    // Only attach UnityEngine.Object refs; non-UnityEngine.Object context would cause an overload error.
    static Object AsUnityObject(object ctx) => ctx as Object;
}

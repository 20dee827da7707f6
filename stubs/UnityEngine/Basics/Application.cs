// Stand-in for UnityEngine.Application: paths and identity the host sets, quit and URL requests recorded,
// log events raised by Debug. RuntimePlatform, SystemLanguage and NetworkReachability with it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, Android, IPhonePlayer, WindowsEditor }

    public enum SystemLanguage { Arabic, English, French, German, Persian, Russian, Spanish, Turkish, Unknown }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_Persistent, s_Streaming, s_Data, s_TempCache;
        static readonly Dictionary<LogType, StackTraceLogType> s_StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();
        static readonly List<string> s_OpenedUrls = new List<string>();

        internal static bool QuitRequested;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        // Identity: the host may set these before the game starts.
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.DefaultCompany.Game";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Game";
        /// <summary>
        /// This is a fixed value here, not the version of a running engine.
        /// </summary>
        public static string unityVersion => "6000.0.0f1";

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Only the listed languages are recognised here; any other culture, such as Italian, gives
        /// Unknown, whereas Unity reports many more languages.
        /// </summary>
        public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "ar" => SystemLanguage.Arabic, "en" => SystemLanguage.English, "fr" => SystemLanguage.French,
            "de" => SystemLanguage.German, "fa" => SystemLanguage.Persian, "ru" => SystemLanguage.Russian,
            "es" => SystemLanguage.Spanish, "tr" => SystemLanguage.Turkish, _ => SystemLanguage.Unknown
        };

        // The loopback game server is always reachable; the host may set another value.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; internal set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath => s_Persistent ??= Ensure(Path.Combine(UserDataRoot, "persistent"));
        public static string streamingAssetsPath => s_Streaming ??= Ensure(Path.Combine(UserDataRoot, "StreamingAssets"));
        public static string dataPath => s_Data ??= Ensure(Path.Combine(UserDataRoot, "Data"));
        public static string temporaryCachePath => s_TempCache ??= Ensure(Path.Combine(Path.GetTempPath(), companyName, productName));

        static string UserDataRoot => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            companyName, productName);

        static string Ensure(string dir) { Directory.CreateDirectory(dir); return dir; }

        // Called by the host before the game starts; a null argument keeps that folder's default.
        public static void SetPaths(string persistentDataPath, string streamingAssetsPath, string dataPath)
        {
            if (persistentDataPath != null) s_Persistent = Ensure(Path.GetFullPath(persistentDataPath));
            if (streamingAssetsPath != null) s_Streaming = Path.GetFullPath(streamingAssetsPath);
            if (dataPath != null) s_Data = Path.GetFullPath(dataPath);
            PlayerPrefs.Reset();
        }

        /// <summary>
        /// Unlike Unity, which ends the player, this only sets QuitRequested once, raises quitting
        /// and saves PlayerPrefs; the process keeps running.
        /// </summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            quitting?.Invoke();
            PlayerPrefs.SaveOnQuit();
        }

        // No browser: the URL is logged and kept in OpenedURLs.
        public static IReadOnlyList<string> OpenedURLs { get { lock (s_OpenedUrls) return s_OpenedUrls.ToArray(); } }
        public static void OpenURL(string url)
        {
            lock (s_OpenedUrls) s_OpenedUrls.Add(url);
            Debug.Log("[Application] OpenURL " + url);
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            lock (s_StackTraceTypes) s_StackTraceTypes[logType] = stackTraceType;
        }
        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            lock (s_StackTraceTypes) return s_StackTraceTypes.TryGetValue(logType, out var t) ? t : StackTraceLogType.ScriptOnly;
        }

        internal static bool HasLogListeners => logMessageReceived != null || logMessageReceivedThreaded != null;

        // A listener that throws is not allowed to break the caller's Debug.Log.
        // A listener that logs does not raise the events again (on its thread).
        [ThreadStatic] static bool t_Raising;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (t_Raising) return;
            t_Raising = true;
            try
            {
                Raise(logMessageReceivedThreaded, condition, stackTrace, type);
                // Both events are raised on the thread that logged; Unity raises
                // logMessageReceived only on the main thread.
                Raise(logMessageReceived, condition, stackTrace, type);
            }
            finally { t_Raising = false; }
        }

        static void Raise(LogCallback cb, string condition, string stackTrace, LogType type)
        {
            if (cb == null) return;
            foreach (LogCallback h in cb.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("[Application] log listener threw: " + e); }
            }
        }
    }
}

// Stand-in for UnityEngine.Debug and LogType: writes to the console and raises Application's log events.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum StackTraceLogType { None, ScriptOnly, Full }

    public static class Debug
    {
        static readonly object ConsoleLock = new object();

        // The host may set this; a development build by default.
        public static bool isDebugBuild { get; set; } = true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored in every overload here; Unity uses it to highlight the
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogAssertion(object message) => Write(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => Write(LogType.Assert, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            string text;
            string trace = "";
            if (message is Exception e)
            {
                text = e.GetType().Name + ": " + e.Message;
                trace = e.StackTrace ?? "";
            }
            else
            {
                text = message == null ? "Null" : message.ToString();
                if (Application.HasLogListeners && Application.GetStackTraceLogType(type) != StackTraceLogType.None)
                    trace = new System.Diagnostics.StackTrace(2, false).ToString();
            }
            lock (ConsoleLock)
            {
                var w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
                if (message is Exception) w.WriteLine(trace);
            }
            Application.RaiseLog(text, trace, type);
        }
    }
}

// Stand-in for UnityEngine.Debug (log lines to standard output + Application.logMessageReceived; draws nothing).
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// This is always false in this stub, unlike Unity, where it is true in the editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type switch
            {
                LogType.Log => "Log",
                LogType.Warning => "Warning",
                LogType.Exception => "Exception",
                _ => "Error",
            };
            Console.Out.WriteLine($"[{prefix}] {message}");
            Application.RaiseLog(message, stackTrace, type);
        }

        static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => Write(LogType.Log, Text(message), "");
        /// <summary>
        /// The context object is ignored by every overload here, while Unity uses it to select and
        /// highlight that object from the editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message), "");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");

        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message), "");
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");

        public static void LogError(object message) => Write(LogType.Error, Text(message), "");
        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message), "");
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), "");
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), "");

        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
            => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message), ""); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, Text(message), ""); }

        /// <summary>
        /// All four draw methods have empty bodies here, while Unity draws the line or ray in the
        /// Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Debug.Write(LogType.Assert, "Assertion failure. Value was False\n" + message, "");
        }
    }
}

// Stand-in for UnityEngine.Application (data folders under EngineRuntime.DataFolder, quit request, log event).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Reset()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine($"logMessageReceived handler failed: {e}"); }
            }
        }

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string dataPath => EngineRuntime.DataFolder;
        public static string persistentDataPath => Path.Combine(EngineRuntime.DataFolder, "persistent");
        public static string temporaryCachePath => Path.Combine(EngineRuntime.DataFolder, "temp");
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => EngineRuntime.QuitRequested = true;
        /// <summary>
        /// The exit code is ignored here, unlike Unity, which hands it to the process on platforms
        /// that support it; both overloads only set QuitRequested.
        /// </summary>
        public static void Quit(int exitCode) => EngineRuntime.QuitRequested = true;
    }
}

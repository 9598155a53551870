// Stand-in for Unity's Debug, Application and LogType (UnityEngine): Debug.Log* print to the console and raise
// Application.logMessageReceived as Unity does; Application holds plain settings, Quit only records the call.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Fixed at true in this stub, whereas Unity gives true only in the Editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument of this and the other context overloads is ignored here, whereas
        /// Unity uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            string text = $"{exception.GetType().FullName}: {exception.Message}";
            System.Console.WriteLine(text);
            System.Console.WriteLine(exception.StackTrace);
            Application.Raise(text, exception.StackTrace ?? "", LogType.Exception);
        }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// These draw calls do nothing in this stub, whereas Unity draws the line or ray in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            System.Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.Raise(text, "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed values here, however the process was started, whereas Unity reports whether the
        /// player runs with -batchmode and whether it runs in the Editor.
        /// </summary>
        public static bool isBatchMode => true;
        public static bool isEditor => false;
        public static string version => "0.0.0";
        public static string unityVersion => "2022.3.62f1";
        public static string productName => "Valheim";
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "HostStubs", "persistent");
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "valheim_Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        // Stand-in only: set by Quit (which ends nothing here).
        public static bool QuitRequested { get; private set; }
        public static int QuitExitCode { get; private set; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            QuitExitCode = exitCode;
            quitting?.Invoke();
        }
        internal static void ResetQuit() { QuitRequested = false; QuitExitCode = 0; }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}

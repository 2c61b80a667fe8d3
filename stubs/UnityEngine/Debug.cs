// Stand-in for the engine's Debug (the log, printed to standard output) and Application.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true here; Unity gives false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception)
        {
            string stack = exception.StackTrace ?? "";
            string[] lines = stack.Split('\n');
            string first = lines[0].Trim() + (lines.Length > 1 && lines[0].Contains("UnityEngine.") ? " " + lines[1].Trim() : "");
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + (first.Length > 0 ? " (" + first + ")" : ""), stack);
        }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        /// <summary>
        /// These are empty here; Unity draws the lines and rays in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(LogType type, object message, string stack = "")
        {
            string text = message == null ? "Null" : message.ToString();
            if (Application.logToConsole) Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Application.RaiseLog(text, stack ?? "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static bool logToConsole = true;
        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stack, type);
        }

        public static string persistentDataPath { get; internal set; }
        /// <summary>
        /// Unity gives the game's data folder; this stub gives the program's base directory.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return "1.0"; } }
        public static bool isQuitting { get; internal set; }
        public static int targetFrameRate { get; set; }

        /// <summary>
        /// Unity closes the player; this stub only sends OnApplicationQuit once and marks quitting.
        /// </summary>
        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            Engine.BroadcastAll("OnApplicationQuit");
        }

        internal static void Reset() { isQuitting = false; logMessageReceived = null; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in"; } }
    }
}

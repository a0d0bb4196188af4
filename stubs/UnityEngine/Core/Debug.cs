// Stand-in for UnityEngine.Debug (Unity engine): the console log goes to stdout, to the player's log file (Player.log in the
// persistent data folder) and to Application.logMessageReceived; drawing is inert.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Log, Warning and Assert messages reach logMessageReceived with an empty trace here,
            // while Unity by default passes a stack trace for every log type.
            string trace = type == LogType.Error || type == LogType.Exception ? Environment.StackTrace : "";
            string line = type == LogType.Log ? text : "[" + type + "] " + text;
            Console.Out.WriteLine(line);
            WriteFile(line);
            Application.RaiseLog(text, trace, type);
        }

        static readonly object s_FileLock = new object();
        static StreamWriter s_File;
        static string s_FilePath;

        /// <summary>The session's log in Player.log, begun afresh in each persistent data folder (each start), as the player writes it.</summary>
        static void WriteFile(string line)
        {
            lock (s_FileLock)
            {
                string path = Path.Combine(Application.persistentDataPath, "Player.log");
                if (path != s_FilePath)
                {
                    s_File?.Dispose();
                    s_File = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
                    s_FilePath = path;
                }
                s_File.WriteLine(line);
            }
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        /// <summary>
        /// The condition here is the exception's ToString, trace included, and the trace is the
        /// logging call's own, while Unity passes the exception's type and message as the condition
        /// and the exception's stack as the trace.
        /// </summary>
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
    }
}

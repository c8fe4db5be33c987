// Stand-in for UnityEngine.Debug (Unity engine, absent here): logs to the console, to Debug.Lines and to Application's log callback; drawing does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        // Stand-in only: every logged line ("[Log] …", "[Warning] …", "[Error] …"), for tests.
        public static readonly List<string> Lines = new List<string>();

        // Stand-in only: whether lines are also written to the console.
        public static bool Echo = true;

        /// <summary>
        /// Always false here; Unity gives true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// The context object is ignored; Unity uses it to highlight that object when the console
        /// message is selected.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        // As Unity's console: "<Type>: <message>" followed by the stack trace.
        public static void LogException(Exception exception)
        {
            // Reaches Application's log callback as LogType.Error; Unity reports exceptions as
            // LogType.Exception.
            if (exception == null) { Write("Error", null); return; }
            string text = exception.GetType().Name + ": " + exception.Message;
            if (exception.StackTrace != null) text += "\n" + exception.StackTrace;
            Write("Error", text);
        }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(CultureInfo.InvariantCulture, format, args)); }

        /// <summary>
        /// Failed asserts reach the callback as LogType.Error here; Unity uses LogType.Assert.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write("Error", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Error", message); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        internal static void ResetState()
        {
            lock (Lines) Lines.Clear();
        }

        private static void Write(string kind, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string line = "[" + kind + "] " + text;
            lock (Lines) Lines.Add(line);
            if (Echo) Console.WriteLine(line);
            Application.LogReceived(text, kind == "Error" ? LogType.Error : kind == "Warning" ? LogType.Warning : LogType.Log);
        }
    }
}

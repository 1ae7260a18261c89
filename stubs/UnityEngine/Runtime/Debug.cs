// Stand-in for UnityEngine.Debug and LogType (Unity engine runtime): messages to the console and to
// Application.logMessageReceived.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        /// <summary>
        /// Unity also has Assert = 1 between Error and Warning, which this stub leaves out.
        /// </summary>
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        /// <summary>Where log lines go (the console by default).</summary>
        internal static TextWriter s_Writer;

        /// <summary>
        /// This is always true here; a Unity release player returns false, and only the editor and
        /// development builds return true.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, Trim(exception.StackTrace ?? ""));
        }

        // Drops the reflection frames through which the player calls scripts.
        static string Trim(string trace)
        {
            StringWriter w = new StringWriter();
            foreach (string line in trace.Split('\n'))
            {
                string l = line.TrimEnd('\r');
                if (l.Length == 0 || l.Contains(" System.Reflection.") || l.Contains(" InvokeStub_")) continue;
                w.WriteLine(l);
            }
            return w.ToString().TrimEnd();
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(LogType type, string message, string stackTrace)
        {
            if (stackTrace == null) stackTrace = type == LogType.Log ? "" : new StackTrace(2, false).ToString();
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            lock (s_Lock)
            {
                TextWriter w = s_Writer ?? Console.Out;
                w.WriteLine(prefix + message);
                if (type == LogType.Exception && stackTrace.Length > 0) w.WriteLine(stackTrace);
                w.Flush();
            }
            Application.RaiseLog(message, stackTrace, type);
        }
    }
}

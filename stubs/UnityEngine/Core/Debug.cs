// Engine stand-in: UnityEngine.Debug (Unity's console log) and LogType; messages go to standard output and to
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        /// <summary>Stand-in only: whether log lines are written to standard output (hosts print them; tests may not).</summary>
        public static bool writeToConsole = true;

        public static bool isDebugBuild { get; set; }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (writeToConsole)
                Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, message is Exception e ? e.StackTrace ?? string.Empty : string.Empty, type);
        }
    }
}

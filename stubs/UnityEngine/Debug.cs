// Stand-in for the Unity engine: Debug logging through Debug.unityLogger to the console.
using System;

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

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        /// <summary>
        /// This logger has no filterLogType, so every log type passes whenever logEnabled is true,
        /// unlike Unity's Logger, which also drops types beyond filterLogType.
        /// </summary>
        bool logEnabled { get; set; }
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }

        /// <summary>
        /// Messages are turned to text with plain ToString, so numbers follow the current culture,
        /// unlike Unity's Logger, which formats IFormattable messages with the invariant culture.
        /// </summary>
        static string Text(object message) => message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();

        public void Log(LogType logType, object message) => Log(logType, message, null);
        public void Log(LogType logType, object message, Object context) { if (logEnabled) logHandler?.LogFormat(logType, context, "{0}", Text(message)); }
        public void Log(object message) => Log(LogType.Log, message, null);
        public void Log(string tag, object message) => Log(LogType.Log, tag + ": " + Text(message), null);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + Text(message), null);
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + Text(message), null);
        public void LogException(Exception exception) => LogException(exception, null);
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler?.LogException(exception, context); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (logEnabled) logHandler?.LogFormat(logType, context, format, args); }
    }

    sealed class ConsoleLogHandler : ILogHandler
    {
        /// <summary>
        /// The context argument is ignored here, unlike Unity, which uses it to tie the message to
        /// that object in the Editor.
        /// </summary>
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, message, "");
        }

        public void LogException(Exception exception, Object context) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        // The player's log goes to the process's standard output, not through System.Console, which the game may redirect into this log.
        static readonly System.IO.TextWriter s_Out = new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            s_Out.WriteLine(prefix + message + (type == LogType.Exception && stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            Application.RaiseLogMessage(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        static readonly ConsoleLogHandler s_Console = new ConsoleLogHandler();
        static readonly ILogger s_Logger = new Logger(s_Console);

        internal static void ResetLogger()
        {
            s_Logger.logHandler = s_Console;
            s_Logger.logEnabled = true;
        }

        public static ILogger unityLogger => s_Logger;

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);
        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Log, context, format, args);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, null, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Error, context, format, args);
        /// <summary>
        /// These checks always run here, unlike Unity's Debug.Assert, which is conditional on
        /// UNITY_ASSERTIONS and so is dropped from builds without that symbol.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
    }
}

// Stand-in for the shared logic library: logging interface, flags and loggers.
using System;

namespace SharedLogicUtils.source.Logging
{
    [Flags]
    public enum LogFlag
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 4,
        All = Info | Warning | Error
    }

    public interface ILogger
    {
        void Log(string message, LogFlag flags = LogFlag.None);
    }

    public static class SLULogger
    {
        public static void Debug(string message)
        {
            Console.WriteLine("[SLU] " + message);
        }
    }
}

namespace SharedLogicUtils.source.Logging.Implementations
{
    public class NullLogger : ILogger
    {
        public void Log(string message, LogFlag flags = LogFlag.None)
        {
        }
    }
}

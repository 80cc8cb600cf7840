using System;
using UnityEngine;

public class RainierLogHandler : ILogHandler {
    private const string ERROR_EXCEPTION = "10099";
    private ILogHandler m_DefaultLogHandler;

    public RainierLogHandler() {
        m_DefaultLogHandler = Debug.unityLogger.logHandler;
    }

    public void ResetLogHandler() {
        Debug.unityLogger.logHandler = m_DefaultLogHandler;
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) {
        if (logType == LogType.Exception) {
            LogFormatException(logType, context, format, args);
        } else {
            LogFormatConditional(logType, context, format, args);
        }
    }

    private void LogFormatConditional(LogType logType, UnityEngine.Object context, string format,
        params object[] args) {
#if DEVELOPMENT_BUILD || UNITY_EDITOR
            m_DefaultLogHandler.LogFormat(logType, context, format, args);
#endif

#if DEVELOPMENT_BUILD || UNITY_EDITOR
        if (DebugManager.instance != null)
        {
            DebugManager.instance.HandleLog(string.Format(format, args), "", logType);
        }
#endif
    }

    private void LogFormatException(LogType logType, UnityEngine.Object context, string format, params object[] args) {
        m_DefaultLogHandler.LogFormat(logType, context, format, args);

        if (DebugManager.instance != null)
        {
            DebugManager.instance.HandleLog(string.Format(format, args), "", logType);
        }
    }

    public void LogException(Exception exception, UnityEngine.Object context) {
        if (GameManager.instance && !GameManager.instance.finishedLoading) {
            string error = ERROR_EXCEPTION;
            GameManager.instance.HasLoadError(error);
        }

        m_DefaultLogHandler.LogException(exception, context);

        if (DebugManager.instance != null)
        {
            DebugManager.instance.HandleLog(exception.Message, exception.StackTrace, LogType.Exception);
        }
    }
}

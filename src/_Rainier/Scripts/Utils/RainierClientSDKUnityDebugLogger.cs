using SharedLogicUtils.source.Logging;

namespace _Rainier.Scripts.Utils
{
    /// <summary>
    /// SDK logger that filters messages by a set of enabled flags.
    /// </summary>
    public class RainierClientSDKUnityDebugLogger : ILogger
    {
        private readonly LogFlag enabledFlags;
        
        /// <summary>
        /// Defaults to every flag, so nothing is filtered out unless the caller narrows the set.
        /// </summary>
        public RainierClientSDKUnityDebugLogger(LogFlag enabledFlags = LogFlag.All)
        {
            this.enabledFlags = enabledFlags;
        }

        /// <summary>
        /// Messages logged with the default flag None never pass the filter, since None shares no
        /// bits with any enabled set.
        /// </summary>
        public void Log(string message, LogFlag flags = LogFlag.None)
        {
            // Bitwise AND - will return true if any of the enabled bits are also present in the incoming (flags) variable. Other bits may be present in the flags variable as well.
            if ((enabledFlags & flags) > 0)
            {
                // Prefix that tags these lines as coming from the SDK.
                string prefixedMessage = "[RainierSDK]:" + message;
                // Exact match: a combined value such as Warning plus Error falls to the default
                // branch.
                switch (flags)
                {
                    case LogFlag.Warning:
                        break;
                    
                    case LogFlag.Error:
                        break;
                    
                    default:
                        break;
                }
            }
        }
    }
}

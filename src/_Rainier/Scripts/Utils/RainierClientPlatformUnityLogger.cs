/*
 * Client logger whose Log and Error methods do nothing with their message.
 */
using Platform.Sdk;

namespace _Rainier.Scripts.Utils
{
    public class RainierClientPlatformUnityLogger : IClientLogger
    {
        public void Log(string message)
        {
        }

        public void Error(string message)
        {
        }
    }
}

// Replacement for the maker's endpoint library: the active environment's name and content addresses.
using LANNOLIX.Build;

namespace LANNOLIX.EndpointConfigs
{
    public static class EndpointManager
    {
        public static string CurrentServerEnv => GameVersionInfo.instance.activeServerEnv.envName ?? "";

        /// <summary>A content-store path under the active environment's content address.</summary>
        public static string GetS3Endpoint(string relativePath)
        {
            return GameVersionInfo.instance.activeServerEnv.contentPath + relativePath;
        }
    }
}

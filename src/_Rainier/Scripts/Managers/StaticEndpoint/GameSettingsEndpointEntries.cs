/*
 * Compile-time string keys for the friends and friend-request poll interval settings. Because they
 * are const, their values are copied into each calling assembly, so changing one requires
 * recompiling the callers.
 */
using _Rainier.Scripts.Managers.StaticEndpoint;
using Rainier.Configurations;
using _Rainier.Scripts.Config;
using _Rainier.Scripts.Utils.ReferenceProvider;
using Newtonsoft.Json;
using RainierClientSDK;
using static RainierClientSDK.UserAccounts.UserAccountSDK;

namespace _Rainier.Scripts.Managers.StaticEndpoint
{
    public static class GameSettingsEndpointEntries
    {
        public const string POLL_INTERVAL_FRIENDS = "poll_interval_friends";
        public const string POLL_INTERVAL_FRIENDS_REQUESTS = "poll_interval_friends_requests";
    }
}

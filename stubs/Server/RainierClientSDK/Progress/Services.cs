// Stand-in for the game server's client SDK: small player services (gifts, read news, screen name, server info) kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using StandInServer;

namespace RainierClientSDK.source.Gift
{
    public static class Gift
    {
        public static ReadOnlyCollection<string> claimedGifts_V_1_0 => LocalServer.Instance.ClaimedGifts.AsReadOnly();

        public static Task<bool> UpdateGiftInfoAsync(Action<ErrorResponse> onError) => Task.FromResult(true);

        // A gift (an item set) is granted once; a second claim grants nothing.
        public static Task<List<ItemData>> ClaimGiftsAsync(string itemSetName, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            if (server.ClaimedGifts.Contains(itemSetName))
            {
                return Task.FromResult<List<ItemData>>(null);
            }
            server.ClaimedGifts.Add(itemSetName);
            return Task.FromResult(server.GrantItemSet(itemSetName));
        }
    }
}

namespace RainierClientSDK.source.News
{
    public static class ReadNews
    {
        public static Task<IReadOnlyCollection<string>> GetReadNewsAsync(Action<ErrorResponse> onError)
        {
            return Task.FromResult<IReadOnlyCollection<string>>(new List<string>(LocalServer.Instance.ReadNews));
        }

        public static Task<bool> IsNewsReadAsync(string newsId, Action<ErrorResponse> onError)
        {
            return Task.FromResult(LocalServer.Instance.ReadNews.Contains(newsId));
        }

        public static Task<bool> SetNewsItemReadAsync(string newsId, Action<ErrorResponse> onError)
        {
            return Task.FromResult(LocalServer.Instance.ReadNews.Add(newsId));
        }
    }
}

namespace RainierClientSDK
{
    public static class ProfileService
    {
        public static string GetPlayerName() => LocalServer.Instance.PlayerName;

        public static bool SetPlayerName(string name, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.PlayerName = name;
            return true;
        }
    }

    public static class ServiceInfo
    {
        public static Task<ServiceInfoResponse> GetServiceInfo()
        {
            return Task.FromResult(new ServiceInfoResponse
            {
                image = "local",
                commit = "local",
                sdkVersion = "local",
                engineSource = "in-process stand-in",
                engineVersion = "local"
            });
        }
    }
}

// Stand-in for the game server's client SDK: the player's profile (tutorial progress, locale, active decks) kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchLogic;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;

namespace RainierClientSDK.source.Player
{
    public class PlayerProfileInfo
    {
        public string preferredLocale = "en-US";
        public string ftueVersion = "1";
        public int ftueCheckpoint;
        public int ftueTimeSpent;
        public bool hasRandomizedAvatar;
        public Dictionary<string, string> activeDeckIDs = new Dictionary<string, string>();

        public string GetActiveDeckForMode(GameMode mode)
        {
            return activeDeckIDs.TryGetValue(mode.ToString(), out var id) ? id : null;
        }
    }

    public static class Player
    {
        public static PlayerProfileInfo GetCachedPlayerInfo() => LocalServer.Instance.Profile;

        public static Task<PlayerProfileInfo> GetPlayerInfoAsync(Action<ErrorResponse> onError)
        {
            return Task.FromResult(LocalServer.Instance.Profile);
        }

        public static Task<PlayerProfileInfo> SetActiveDeckAsync(GameMode mode, string deckId, Action<ErrorResponse> onError)
        {
            var profile = LocalServer.Instance.Profile;
            var modes = mode == GameMode.Casual ? new[] { GameMode.Standard, GameMode.StandardAlt } : new[] { mode };
            foreach (var m in modes)
            {
                profile.activeDeckIDs[m.ToString()] = deckId;
            }
            return Task.FromResult(profile);
        }

        public static Task<bool> SetPreferredLocaleAsync(string locale, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.Profile.preferredLocale = locale;
            return Task.FromResult(true);
        }

        public static Task<FTUEVersionResponse> GetFTUEVersionAsync(Action<ErrorResponse> onError)
        {
            var profile = LocalServer.Instance.Profile;
            return Task.FromResult(new FTUEVersionResponse { ftueVersion = profile.ftueVersion, ftueCheckpoint = profile.ftueCheckpoint });
        }

        public static Task<int> SetFTUECheckpointAsync(int checkpoint, int timeSpent, List<Dictionary<string, object>> keysToAdd, bool checkQuest, Action<ErrorResponse> onError)
        {
            var profile = LocalServer.Instance.Profile;
            profile.ftueCheckpoint = checkpoint;
            profile.ftueTimeSpent += timeSpent;
            UnityEngine.Debug.Log($"Server stand-in: tutorial checkpoint {checkpoint} saved");
            return Task.FromResult(checkpoint);
        }
    }
}

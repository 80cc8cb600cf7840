// Stand-in for the game server's client SDK: the player's level (prestige) and pending match experience kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Prestige;
using StandInServer;

namespace RainierClientSDK.source.Prestige
{
    public class PrestigeQuery
    {
        public class PrestigeInfo
        {
            public int CurrentLevel { get; set; } = 1;
            public int CurrentPrestigeTier { get; set; }
            public int CurrentLevelExperience { get; set; }
            public int PendingLevel { get; set; } = 1;
            public int PendingPrestigeTier { get; set; }
            public int PendingLevelExperience { get; set; }
            public int PendingMatchExperience { get; set; }

            public PrestigeInfo Clone() => (PrestigeInfo)MemberwiseClone();
        }
    }

    public static class Prestige
    {
        public static PrestigeQuery.PrestigeInfo GetCachedInfo() => LocalServer.Instance.Prestige.Clone();

        public static Task<PrestigeQuery.PrestigeInfo> GetPrestigeInfoAsync(Action<ErrorResponse> onError, bool refresh)
        {
            return Task.FromResult(GetCachedInfo());
        }

        // The stand-in has no level table, so no level rewards are due.
        public static Task<SortedDictionary<int, List<LevelRewards>>> CalculateExperienceAndRewardsAsync(Action<ErrorResponse> onError)
        {
            return Task.FromResult(new SortedDictionary<int, List<LevelRewards>>());
        }

        public static Task<bool> FinalizeClaimPrestigeInfoAsync(ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var p = LocalServer.Instance.Prestige;
            p.CurrentLevel = p.PendingLevel;
            p.CurrentPrestigeTier = p.PendingPrestigeTier;
            p.CurrentLevelExperience = p.PendingLevelExperience;
            p.PendingMatchExperience = 0;
            return Task.FromResult(true);
        }
    }
}

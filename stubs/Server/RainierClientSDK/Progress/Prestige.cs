// Stand-in for the game server's client SDK: the player's level (prestige) and pending match experience kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public const string LevelDataDocument = "prestige-level-data_0.0", LevelDataKey = "Primary";

        // Works the pending match experience through the level table (the "prestige-level-data" document): the levels
        // reached (past a tier's level cap the next prestige tier starts at level 1), and the item sets due on each.
        public static Task<SortedDictionary<int, List<LevelRewards>>> CalculateExperienceAndRewardsAsync(Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            var p = server.Prestige;
            var rewards = new SortedDictionary<int, List<LevelRewards>>();
            var table = server.ConfigLoader.GetCachedValue<PrestigeSettings>(LevelDataDocument, LevelDataKey, onError)?.PrestigeLevelData;
            if (table == null || table.Count == 0)
            {
                return Task.FromResult(rewards);
            }
            int level = p.CurrentLevel, tier = p.CurrentPrestigeTier, xp = p.CurrentLevelExperience + p.PendingMatchExperience;
            for (int required = Required(table, tier, level); required > 0 && xp >= required; required = Required(table, tier, level))
            {
                xp -= required;
                level++;
                if (level > TierOf(table, tier).LevelCap)
                {
                    tier++;
                    level = 1;
                }
                if (server.LevelRewardItemSets.TryGetValue(level, out var itemSets))
                {
                    rewards[level] = itemSets.Select(id => new LevelRewards { ItemSetId = id }).ToList();
                }
            }
            p.PendingLevel = level;
            p.PendingPrestigeTier = tier;
            p.PendingLevelExperience = xp;
            server.PendingLevelRewards = rewards;
            return Task.FromResult(new SortedDictionary<int, List<LevelRewards>>(rewards));
        }

        // The table entry for a prestige tier: the last whose base level the tier has reached.
        private static PrestigeLevelData TierOf(List<PrestigeLevelData> table, int tier) =>
            table.LastOrDefault(t => t.PrestigeSettingsBaseLevel <= tier) ?? table[0];

        // Experience needed to leave a level: the last cadence step started at or below it.
        private static int Required(List<PrestigeLevelData> table, int tier, int level) =>
            TierOf(table, tier).RequiredExperienceCadence.LastOrDefault(c => c.StartingLevel <= level)?.ExperienceRequired ?? 0;

        public static Task<bool> FinalizeClaimPrestigeInfoAsync(ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var p = LocalServer.Instance.Prestige;
            p.CurrentLevel = p.PendingLevel;
            p.CurrentPrestigeTier = p.PendingPrestigeTier;
            p.CurrentLevelExperience = p.PendingLevelExperience;
            p.PendingMatchExperience = 0;
            var server = LocalServer.Instance;
            foreach (var itemSet in server.PendingLevelRewards.Values.SelectMany(r => r))
            {
                server.GrantItemSet(itemSet.ItemSetId);
            }
            server.PendingLevelRewards = new SortedDictionary<int, List<LevelRewards>>();
            return Task.FromResult(true);
        }
    }
}

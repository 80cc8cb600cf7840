// Stand-in for the match rules library: all of a player's tracked stats, keyed by gameplay type and mode.
using System.Collections.Generic;
using SharedLogicUtils.source.DataTypes.PlayerStats;

namespace MatchLogic
{
    public class AllStatsResult
    {
        public Dictionary<string, TrackedStats> gameTypeAndModeStats = new Dictionary<string, TrackedStats>();
    }
}

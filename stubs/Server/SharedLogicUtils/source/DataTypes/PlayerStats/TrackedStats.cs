// Stand-in for the shared logic library: a player's tracked statistics for one gameplay type and mode.
using System.Collections.Generic;
using MatchLogic;

namespace SharedLogicUtils.source.DataTypes.PlayerStats
{
    public class TrackedStats
    {
        // The overall bucket is kept under the "no particular" type and mode.
        public static readonly GameplayType GAMEPLAY_TYPE_FOR_OVERALL_STATS = GameplayType.Invalid;
        public static readonly GameMode GAMEMODE_FOR_OVERALL_STATS = GameMode.Invalid;

        public Dictionary<TrackedStatType, object> stats = new Dictionary<TrackedStatType, object>();

        public static string GetKey(GameplayType gameplayType, GameMode gameMode) => gameplayType + "_" + gameMode;

        public T GetStat<T>(TrackedStatType type) => stats.TryGetValue(type, out var value) && value is T t ? t : default;
    }
}

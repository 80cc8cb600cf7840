// Stand-in for the game server's client SDK: player statistics, end-of-match stats and pending match currency kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchLogic;
using RainierClientSDK.source.ExpansionChallenge;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.PlayerStats;
using StandInServer;

namespace RainierClientSDK.source.PlayerStats
{
    public static class PlayerStats
    {
        public static Task<AllStatsResult> GetAllPlayerStatsAsync(Action<ErrorResponse> onError)
        {
            return Task.FromResult(new AllStatsResult { gameTypeAndModeStats = new Dictionary<string, TrackedStats>(LocalServer.Instance.Stats) });
        }

        public static Task<TrackedStats> GetPlayerStatsAsync(GameplayType gameplayType, GameMode gameMode, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.Stats.TryGetValue(TrackedStats.GetKey(gameplayType, gameMode), out var stats);
            return Task.FromResult(stats ?? new TrackedStats());
        }

        public static Task<int> GetPendingMatchCurrencyAsync(Action<ErrorResponse> onError)
        {
            return Task.FromResult(LocalServer.Instance.PendingMatchSoftCurrency);
        }

        public static Task<int> FinalizeClaimPendingSoftCurrencyAsync(ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            return Task.FromResult(LocalServer.Instance.ClaimPendingSoftCurrency());
        }
    }
}

namespace RainierClientSDK.source.EndGameStats
{
    public class EndGameStatsResponse
    {
        public bool correctMatch;
        public int pendingMatchSoftCurrency;
        public ExpansionChallengeProfileDataResult expansionChallengeResponse;
    }

    public static class EndGameStats
    {
        // The match still running (not ended) for this player, or empty.
        public static Task<string> GetActiveMatchIDAsync()
        {
            return Task.FromResult(LocalServer.Instance.Matches.ActiveMatchId ?? "");
        }

        public static Task<EndGameStatsResponse> GetEndGameStatsAsync(string matchId, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            return Task.FromResult(new EndGameStatsResponse
            {
                correctMatch = server.Matches.Exists(matchId),
                pendingMatchSoftCurrency = server.PendingMatchSoftCurrency,
                expansionChallengeResponse = new ExpansionChallengeProfileDataResult { success = true, profileData = server.ExpansionProfile }
            });
        }
    }
}

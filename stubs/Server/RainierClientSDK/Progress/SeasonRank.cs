// Stand-in for the game server's client SDK: the player's season rank and season prizes kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using APIs.source.DataTypes;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Season;
using StandInServer;

namespace RainierClientSDK.source.SeasonRank
{
    public class SeasonRankKey
    {
        public uint currentSeason;
        public uint exp;
    }

    public class SeasonRewardsResponse_V_1_0
    {
        public List<ItemData> grantedItems = new List<ItemData>();
        public Dictionary<string, List<PrizeInfo>> seasonRewards;
    }

    public static class SeasonRank
    {
        private static SeasonState State => LocalServer.Instance.Season;

        public static uint seasonIndex => State.seasonIndex;
        public static uint exp => State.exp;
        public static uint highestExp => State.highestExp;
        public static int previousMatchExpDelta => (int)State.previousMatchExpDelta;
        public static uint seasonMatches => State.seasonMatches;
        public static ReadOnlyCollection<string> claimedPrizes_V_1_0 => State.claimedPrizes.AsReadOnly();
        public static ReadOnlyCollection<PrizeInfo> previouslyClaimedPrizes => State.previouslyClaimedPrizes.AsReadOnly();
        public static SeasonRewardsResponse_V_1_0 claimedSeasonEndRewards { get; private set; } = new SeasonRewardsResponse_V_1_0();

        // Answered after a yield, as a server answers later, never within the call.
        public static async Task<bool> UpdateSeasonRankInfoAsync(Action<ErrorResponse> onError)
        {
            await Task.Yield();
            return true;
        }

        // Grants the once-only medals, in the season's config, of the leagues up to the one of the player's highest points that
        // are not claimed yet, marks them claimed (a later claim grants nothing of them) and answers with the granted items.
        public static Task<ReadOnlyCollection<ItemData>> ClaimPrizesAsync(ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            var season = server.ConfigLoader.GetCachedValue<SeasonConfigContent>(ConfigUtils.GetSeasonDocID_V_1_0(State.seasonIndex), ConfigUtils.GetSeasonKey(State.seasonIndex), onError);
            var granted = new List<ItemData>();
            State.previouslyClaimedPrizes.Clear();
            uint reached = season?.leagueRankContent.GetMinEXPForLeague(State.highestExp) ?? 0;
            foreach (var league in season?.seasonEndRewardsContent.seasonRewards ?? new Dictionary<string, List<PrizeInfo>>())
                foreach (var prize in league.Value)
                    if (prize.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL && !State.claimedPrizes.Contains(prize.prizeID) && season.leagueRankContent.GetLeagueMinExp(league.Key) <= reached)
                    {
                        granted.AddRange(server.GrantItemSet(prize.prizeID));
                        State.claimedPrizes.Add(prize.prizeID);
                        State.previouslyClaimedPrizes.Add(prize);
                    }
            return Task.FromResult(granted.AsReadOnly());
        }

        // The stand-in's season does not end by itself, so no end rewards are granted.
        public static Task<SeasonRewardsResponse_V_1_0> HasSeasonEnded(ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            claimedSeasonEndRewards = new SeasonRewardsResponse_V_1_0();
            return Task.FromResult(claimedSeasonEndRewards);
        }

        public static Task<bool> ClearPreviousMatchExpDelta(Action<ErrorResponse> onError)
        {
            State.previousMatchExpDelta = 0;
            return Task.FromResult(true);
        }
    }
}

// Stand-in for the shared logic library: a season's leagues and ranks (ordered by experience) and its end rewards.
using System.Collections.Generic;
using System.Linq;
using APIs.source.DataTypes;

namespace SharedLogicUtils.source.DataTypes.Season
{
    public class SeasonCurrentData
    {
        public uint seasonID;
    }

    public class RankData
    {
        public string rankName;
        public string rankImage;
        // Experience at which this rank is completed.
        public uint expLimit;
    }

    public class LeagueData
    {
        public string leagueName;
        public string leagueInfo;
        public string leagueColorHex;
        public string leagueFrame;
        public List<RankData> rankData = new List<RankData>();
    }

    public class LeagueRankContent
    {
        public List<LeagueData> leagueData = new List<LeagueData>();

        private IEnumerable<(LeagueData league, RankData rank)> Ranks() =>
            leagueData.SelectMany(l => l.rankData.Select(r => (l, r)));

        // The first rank whose limit is above exp; the last rank past every limit.
        private (LeagueData league, RankData rank) At(uint exp)
        {
            var ranks = Ranks().ToList();
            foreach (var r in ranks)
            {
                if (exp < r.rank.expLimit)
                {
                    return r;
                }
            }
            return ranks.LastOrDefault();
        }

        public RankData GetRankByEXP(uint exp) => At(exp).rank;

        public string GetLeagueByEXP(uint exp) => At(exp).league?.leagueName;

        public LeagueData GetLeagueData(string leagueName) => leagueData.FirstOrDefault(l => l.leagueName == leagueName);

        // The limit of the last rank of the league below (0 for the first league).
        public uint GetLeagueMinExp(string leagueName)
        {
            int index = leagueData.FindIndex(l => l.leagueName == leagueName);
            return index <= 0 ? 0 : leagueData[index - 1].rankData.LastOrDefault()?.expLimit ?? 0;
        }

        public uint GetMinEXPForLeague(uint exp) => GetLeagueMinExp(GetLeagueByEXP(exp));
    }

    public class SeasonEndRewardsContent
    {
        // League name -> prizes.
        public Dictionary<string, List<PrizeInfo>> seasonRewards = new Dictionary<string, List<PrizeInfo>>();
    }

    public class SeasonConfigContent
    {
        public uint seasonID;
        public string bannerAssetName;
        public string seasonTitleDate;
        public string endDate;
        public LeagueRankContent leagueRankContent = new LeagueRankContent();
        public SeasonEndRewardsContent seasonEndRewardsContent = new SeasonEndRewardsContent();
    }
}

namespace APIs.source.DataTypes
{
    public class PrizeInfo
    {
        public enum PRIZETYPE
        {
            SEASON_KEEPS,
            SEASON_ONCEONLY_MEDAL
        }

        public string prizeID;
        public PRIZETYPE prizeType;
    }

    // A date written "yyyy-MM-dd" (or any form DateTime reads).
    public class DateValue
    {
        public int year;
        public int month;
        public int day;

        public DateValue(string date)
        {
            if (System.DateTime.TryParse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d))
            {
                year = d.Year;
                month = d.Month;
                day = d.Day;
            }
        }

        public System.DateTime ToDateTime() => year == 0 ? System.DateTime.MinValue : new System.DateTime(year, month, day, 0, 0, 0, System.DateTimeKind.Utc);
    }
}

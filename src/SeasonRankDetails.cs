/*
 * Shows one player's league rank, season experience and progress toward the current rank's
 * experience limit. Each referenced part is optional: a missing reference just skips that part.
 */
using UnityEngine;
using CardDatabase.DataAccess;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LANNOLIX.Localization;
using LANNOLIX.RumbleHandler;
using SharedLogicUtils.source.DataTypes.Season;

public class SeasonRankDetails : MonoBehaviour
{
    public LeagueRankGroupParts rankGroup;
    public LocText rankPointsText;
    public RectTransform progressBar;
    public CanvasGroup infoGroup;
    public float minProgressBarMaxX;

    public void HideInfoGroup()
    {
        if(infoGroup)
        {
            infoGroup.alpha = 0;
        }
    }

    public void Setup(RankData previousRank, RankData currentRank, LeagueData leagueData, uint currSeasonExp)
    {
        if(infoGroup)
        {
            infoGroup.alpha = 1;
        }

        if (rankGroup)
        {
            rankGroup.Setup(currentRank, leagueData, null);
        }

        if (rankPointsText)
        {
            rankPointsText.SetTextByIDFormat(rankPointsText.startResourceId, currSeasonExp);
        }

        if (progressBar)
        {
            // The bar measures progress within the current rank, or from zero when there is no
            // earlier rank. Example: previous limit 100, current limit 300, experience 150 gives
            // (150-100)/200 = 0.25. With minProgressBarMaxX 0.2 the anchor becomes 0.2 + 0.8·0.25
            // = 0.4.
            bool fromStart = currentRank == previousRank || previousRank == null;
            uint usedRangeSeasonExp = fromStart ? currentRank.expLimit : currentRank.expLimit - previousRank.expLimit;
            float usedCurrentSeasonExp = (float)(fromStart ? currSeasonExp : currSeasonExp - previousRank.expLimit) / usedRangeSeasonExp;

            float progressBarNormalizedXSpace = 1 - minProgressBarMaxX;
            float incompleteAmount = progressBarNormalizedXSpace * usedCurrentSeasonExp;

            progressBar.SetAnchorMaxX(minProgressBarMaxX + incompleteAmount);
            progressBar.SetSizeDeltaX(0);
        }
    }
}

using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Used to display info about a league title
/// </summary>
public class LeagueTitleParts : MonoBehaviour, LeagueTowerElement
{
    public LeagueNamePlateParts leagueNamePlateParts;       /// Parts for the name plate.
    public LocText amountText;                              /// Shows the required amount of exp for this league


    // The colors to apply to this title when the rank is achieved
    public List<Image> titleColors = new List<Image>();

    // When the rank is unachieved, we will darken it by this amount
    public float unachievedRankDarkness = 0.5f;

    /// <summary>
    /// Setup with league data
    /// </summary>
    /// <param name="currentLeagueData">League this title displays</param>
    /// <param name="rankAchieved">Whether this league has been reached</param>
    /// <param name="previousLeagueData">League below this one, used for the amount needed</param>
    public void Setup(SharedLogicUtils.source.DataTypes.Season.LeagueData currentLeagueData, bool rankAchieved, SharedLogicUtils.source.DataTypes.Season.LeagueData previousLeagueData = null)
    {
        // First we want to set up the name plate
        if (leagueNamePlateParts)
        {
            // The second argument is always true here, whether or not the rank is achieved;
            // tinting for unachieved ranks is done below instead.
            leagueNamePlateParts.Setup(currentLeagueData, true);
        }

        // Setup our text
        if (amountText && currentLeagueData.rankData != null && currentLeagueData.rankData.Count > 0)
        {
            // Stays 0 for the first league, so the text shows zero exp needed when no previous
            // league is given.
            uint amountNeeded = 0;
            
            if (previousLeagueData != null)
            {
                // The amount needed is the exp limit of the last rank in the league below, so it
                // assumes that league has at least one rank.
                amountNeeded = previousLeagueData.rankData[previousLeagueData.rankData.Count -1].expLimit;
            }

            amountText.SetTextByIDFormat(amountText.startResourceId, amountNeeded);
        }

        Color color;

        // If the hex string does not parse, the title images keep whatever color they already had.
        if (ColorUtility.TryParseHtmlString(currentLeagueData.leagueColorHex, out color))
        {
            foreach (Image titleColor in titleColors)
            {
                if (titleColor)
                {
                    if (!rankAchieved)
                    {
                        // Lerping toward black by unachievedRankDarkness, e.g. 0.5 gives a color
                        // halfway to black; 0 leaves it unchanged and 1 makes it fully black.
                        titleColor.color = Color.Lerp(color, Color.black, unachievedRankDarkness);
                    }
                    else
                    {
                        titleColor.color = color;
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// Get the game object
    /// </summary>
    /// <returns></returns>
    public GameObject GetGameObject() { return gameObject; }
}

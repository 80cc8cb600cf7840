/*
 * Draws a separator between ranks in the league tower. Its label shows the experience at which the
 * current rank starts, and its images are tinted with the league color. If the hex color does not
 * parse, the color is chosen by league name from two fixed fallbacks. Images for unachieved ranks
 * are darkened toward black.
 */
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LeagueRankSeperator : MonoBehaviour, LeagueTowerElement
{
    public LocText amountText;
    public Image seperatorImage;
    public Image expBorderImage;
    public float unachievedRankDarkness = 0.5f;
    Color[] fallBackColors = new Color[2] { new Color(6f / 255, 121f / 255, 178f / 255), new Color(255f / 255 ,40f/255, 49f/255)};

    public void Setup(string leagueName, string leagueColorHex, SharedLogicUtils.source.DataTypes.Season.RankData currentRankData, bool rankAchieved, SharedLogicUtils.source.DataTypes.Season.RankData previousRankData = null)
    {
        if (amountText && currentRankData != null)
        {
            // The start is the previous rank's expLimit. For example, a previous limit of 1000
            // shows 1000, and with no previous rank the label shows 0.
            uint min = 0;
            if (previousRankData != null)
            {
                min = previousRankData.expLimit;
            }
            // The number is put into the format resource already set on the text component.
            amountText.SetTextByIDFormat(amountText.startResourceId, min);
        }

        // Both images must be present, or no color is changed.
        if (seperatorImage && expBorderImage)
        {
            if (ColorUtility.TryParseHtmlString(leagueColorHex, out Color color))
            {
                if (!rankAchieved)
                {
                    // A darkness of 0.5 moves each channel halfway to black.
                    seperatorImage.color = Color.Lerp(color, Color.black, unachievedRankDarkness);
                    expBorderImage.color = Color.Lerp(color, Color.black, unachievedRankDarkness);
                }
                else
                {
                    seperatorImage.color = color;
                    expBorderImage.color = color;
                }
            }
            else
            {
                if (!rankAchieved)
                {
                    // Index 0 is used only for "quick_league"; every other league name takes index
                    // 1.
                    seperatorImage.color = Color.Lerp(fallBackColors[leagueName == "quick_league" ? 0 : 1], Color.black, unachievedRankDarkness);
                    expBorderImage.color = Color.Lerp(fallBackColors[leagueName == "quick_league" ? 0 : 1], Color.black, unachievedRankDarkness);
                }
                else
                {
                    seperatorImage.color = fallBackColors[leagueName == "quick_league" ? 0 : 1];
                    expBorderImage.color = fallBackColors[leagueName == "quick_league" ? 0 : 1];

                }
            }
        }
    }
    /// <summary>
    /// Lets the league tower handle this separator through the LeagueTowerElement interface.
    /// </summary>
    public GameObject GetGameObject()
    {
        return gameObject;
    }
}

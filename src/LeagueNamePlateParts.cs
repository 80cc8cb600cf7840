/*
 * Shows a league's localized name on a name plate and tints the plate images with the league's hex
 * color. If the rank is not yet achieved, the images, the label and the info button are all
 * darkened. ShowInfo later opens an info popup for the league stored by the last Setup.
 */
using SharedLogicUtils.source.DataTypes.Season;
using System.Collections.Generic;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeagueNamePlateParts : MonoBehaviour
{
    [SerializeField]
    private List<Image> colors = new List<Image>();
    [SerializeField]
    private LocText currentLeagueText;
    [SerializeField]
    private TMP_Text leagueText;
    [SerializeField]
    private Image infoButtonImage;
    [SerializeField]
    private float unachievedRankDarkness = 0.5f;

    private LeagueData leagueData;

    public void Setup(LeagueData league, bool rankAchieved = true)
    {
        leagueData = league;
        currentLeagueText.SetTextByID(leagueData.leagueName);
        // If the hex string does not parse, no color is changed and the previous tints remain.
        if (ColorUtility.TryParseHtmlString(league.leagueColorHex, out Color color))
        {
            // The text and info button colors are set inside the loop. With no non-null images in
            // colors, they keep their old colors.
            foreach (Image image in colors)
            {
                if (image)
                {
                    if (!rankAchieved)
                    {
                        if (leagueText)
                        {
                            leagueText.color = Color.Lerp(Color.white, Color.black, unachievedRankDarkness);
                        }
                        if (infoButtonImage)
                        {
                            infoButtonImage.color = Color.Lerp(Color.white, Color.black, unachievedRankDarkness);
                        }
                        image.color = Color.Lerp(color, Color.black, unachievedRankDarkness);
                    }
                    else
                    {
                        if (leagueText)
                        {
                            leagueText.color = Color.white;
                        }
                        if (infoButtonImage)
                        {
                            infoButtonImage.color = Color.white;
                        }
                        image.color = color;
                    }
                }
            }
        }
    }
    public void ShowInfo()
    {
        // Before any Setup call there is no league data, so the info button does nothing.
        if (leagueData != null)
            ManagerSingleton<OverlayManager>.instance.infoPopup.ActivateWithText(leagueData.leagueName, leagueData.leagueInfo);
    }
}

/*
 * Drives the two-sided stats page. SetupStats hands each MatchResultsStatsPage its player's stats
 * and avatar texture before display. ShowStatsPage animates both pages in, setting the win flag on
 * the winner's page only, and fills the victory or defeat header. SkipToSequenceEnd and
 * HideStatsPage end the sequence. The header appears either through a landscape enabler or by
 * sliding its pivot in a coroutine that SkipToSequenceEnd can cut short.
 */
using System.Collections;
using SharedSDKUtils;
using UnityEngine;
using UnityEngine.Serialization;
using LANNOLIX.Localization;
using MatchLogic;
using static MatchLogic.EndGameModification;

public class MatchResultsStats : MonoBehaviour
{
    [SerializeField]
    private AnimatedSetActive visibilityController;

    [SerializeField]
    private MatchResultsStatsPage playerStats;

    [SerializeField]
    private MatchResultsStatsPage opponentStats;

    [SerializeField]
    private RectTransform header;

    [SerializeField]
    private LocText headerText;

    [FormerlySerializedAs("winConditionDescription")]
    [SerializeField]
    private LocText gameEndReasonText;

    [SerializeField]
    private LocText victoryLossIconText;

    [SerializeField]
    private PlayerBasedColorSwap headerColor;

    [SerializeField]
    private float headerIntroDuration;

    [SerializeField]
    private AnimationCurve headerIntroCurve;

    [Header("Landscape-Only Fields")]
    [SerializeField]
    private AnimatedSetActive optionalLandscapeHeaderEnabler;

    [SerializeField]
    private GameObject playerVictoryIcon;
    
    [SerializeField]
    private GameObject playerDefeatIcon;

    public void SetupStats(
        PlayerEndGameStats localPlayerStats,
        Texture playerAvatarTex,
        PlayerEndGameStats opponentPlayerStats,
        Texture opponentAvatarTex)
    {
        playerStats.SetupStatsPage(PlayerID.LOCAL, localPlayerStats, playerAvatarTex);
        opponentStats.SetupStatsPage(PlayerID.OPPONENT, opponentPlayerStats, opponentAvatarTex);
    }

    public void ShowStatsPage(bool didLocalPlayerWin, string gameEndReasonLocID)
    {
        visibilityController.Show();
        playerStats.AnimateIn(didLocalPlayerWin);
        opponentStats.AnimateIn(!didLocalPlayerWin);

        // The same ID labels the header and, when present, the icon text.
        string headerIdString = didLocalPlayerWin ? "match_results_victory" : "match_results_defeat";
        headerText.SetTextByID(headerIdString);
        gameEndReasonText.SetTextByID(gameEndReasonLocID);
        
        if (victoryLossIconText)
        {
            victoryLossIconText.SetTextByID(headerIdString);
        }

        // The icons are toggled only when both are assigned, and each one shows for a single
        // outcome.
        if (playerDefeatIcon && playerVictoryIcon)
        {
            playerDefeatIcon.SetActive(!didLocalPlayerWin);
            playerVictoryIcon.SetActive(didLocalPlayerWin);
        }

        headerColor.SetColorForPlayer(didLocalPlayerWin ? PlayerID.LOCAL : PlayerID.OPPONENT);

        if (optionalLandscapeHeaderEnabler)
        {
            optionalLandscapeHeaderEnabler.Show();
        }
        else
        {
            StartCoroutine(SlideInHeader());
        }
    }

    /// <summary>
    /// Stopping all coroutines halts SlideInHeader partway, so the header is then snapped to its
    /// final pivot and position.
    /// </summary>
    public void SkipToSequenceEnd()
    {
        visibilityController.SetTransitionSpeed(100);
        StopAllCoroutines();
        playerStats.SkipToSequenceEnd();
        opponentStats.SkipToSequenceEnd();

        // Place the header where it should be on the screen
        header.SetPivotY(1f);
        header.SetAnchoredPosY(0f);
    }

    public void HideStatsPage()
    {
        SetAvatarVisibility(false);
        visibilityController.Hide();
        playerStats.HideCard();
        opponentStats.HideCard();
    }

    private void SetAvatarVisibility(bool areAvatarsVisible)
    {
        playerStats.SetAvatarVisibility(areAvatarsVisible);
        opponentStats.SetAvatarVisibility(areAvatarsVisible);
    }
    
    /// <summary>
    /// Moves the Y pivot from 0 to 1 along headerIntroCurve while the anchored Y stays 0, so the
    /// header shifts by its own height. For example, with a duration of 0.5 at t 0.25 the pivot is
    /// the curve value at 0.5. The loop can stop short of 1, hence the final set.
    /// </summary>
    private IEnumerator SlideInHeader()
    {
        for (float t = 0; t < headerIntroDuration; t += Time.smoothDeltaTime)
        {
            header.SetPivotY(Mathf.Lerp(0f, 1f, headerIntroCurve.Evaluate(t / headerIntroDuration)));
            header.SetAnchoredPosY(0);
            yield return null;
        }

        header.SetPivotY(1f);
        header.SetAnchoredPosY(0f);
    }
}

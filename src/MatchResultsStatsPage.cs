/*
 * Fills and animates one player's half of the stats page. SetupStatsPage parks the stat panel and
 * avatar display off to the side, fills the name, color, damage and coin flip stats, and loads the
 * MVP card art. AnimateIn then slides the panel and avatar in one after the other, moves the MVP
 * card on screen and finally sets the victory or loss emphasis. SkipToSequenceEnd snaps every part
 * to its end state, and HideCard sends the card off screen.
 */
using System.Collections;
using CardDatabase.DataAccess;
using SharedSDKUtils;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static MatchLogic.EndGameModification;

public class MatchResultsStatsPage : MonoBehaviour
{
    [Header("Moved Objects")]
    [SerializeField]
    private RectTransform statPageRect;

    [SerializeField]
    private RectTransform avatarDisplayRect;

    [SerializeField]
    private CardPositioner mvpCardPositioner;

    [SerializeField]
    private CardMover mvpCardOnScreenMover;
    
    [SerializeField]
    private CardMover offscreenCardMover;

    [SerializeField]
    private PlayerBasedColorSwap playerHeaderColorizer;

    [SerializeField]
    private LocText playerNameDisplay;

    [SerializeField]
    private StatPageEntry coinFlipStat;

    [SerializeField]
    private StatPageEntry totalDamageStat;

    [FormerlySerializedAs("playerDisplay")]
    [SerializeField]
    private RawImage avatarRenderTexDisplay;

    [Header("Anim Values")]
    [SerializeField]
    private float offscreenPivotX = 1.7f;

    [SerializeField]
    private float entryStaggerDelay = .2f;

    [SerializeField]
    private float delayBeforeVictoryEmphasis = 1f;

    [SerializeField]
    private float entryDuration = .5f;

    [SerializeField]
    private float avatarFadeDuration = .2f;
    
    [SerializeField]
    private CardBasicGraphicLoader mvpCardGraphic;

    [SerializeField]
    private Animator emphasisAnimator;

    [SerializeField]
    private AnimationCurve entryCurve;

    /// <summary>
    /// Cached hash of the Animator integer parameter that PlayEmphasis sets.
    /// </summary>
    private static readonly int VictoryAnimHash = Animator.StringToHash("Victory");

    /// <summary>
    /// Kept from AnimateIn so that SkipToSequenceEnd plays the matching emphasis end state.
    /// </summary>
    private bool didThisPlayerWin;

    public void SetupStatsPage(
        PlayerID whichPlayer,
        PlayerEndGameStats stats,
        Texture avatarTexture)
    {
        SetupMotionStartPositions();
        playerHeaderColorizer.SetColorForPlayer(whichPlayer);
        playerNameDisplay.SetTextDirect(NetworkMatchController.GetPlayerName(whichPlayer));

        // With null stats, the stat entries keep their previous values and no MVP card is loaded.
        if (stats != null)
        {
            totalDamageStat.Setup("match_results_damage_dealt", stats?.damageDealt ?? 999);
            coinFlipStat.Setup("match_results_coin_flips_won", stats?.coinFlipsWon ?? 999);
        }

        avatarRenderTexDisplay.texture = avatarTexture;

        CardDataRow cardData = stats != null ? ManagerSingleton<CardDatabaseManager>.instance?.TryGetCardFromDatabase(stats.mvpCardSourceID) : null;
        if (cardData != null)
        {
            // Either format flag is enough; the alternate illustration is switched on before the
            // load starts and is not switched off here.
            if (ShouldCardBeRenderedAsAlternateIllustration(cardData))
            {
                mvpCardGraphic.DisplayAlternateIllustration(true);
            }

            mvpCardGraphic.StartLoad(cardData.GetImageAssetBundleName(), null, null, true);
        }
    }

    private static bool ShouldCardBeRenderedAsAlternateIllustration(CardDataRow cardRow)
    {
        return
            cardRow.CardFormat.HasFlag(FormatFlags.IgnoreAlternateFilter) ||
            cardRow.CardFormat.HasFlag(FormatFlags.AlternateCostume);
    }

    public void SetAvatarVisibility(bool isVisible)
    {
        avatarRenderTexDisplay.CrossFadeAlpha(isVisible ? 1f : 0f, avatarFadeDuration, false);
    }

    public void AnimateIn(bool isVictory)
    {
        didThisPlayerWin = isVictory;
        StartCoroutine(ShowElements(isVictory));
    }

    public void HideCard()
    {
        mvpCardPositioner.StopAllAnimations();
        mvpCardPositioner.SetMover(offscreenCardMover);
    }

    /// <summary>
    /// With the default values, the stat panel starts at 0 s, the avatar at 0.2 s, the MVP card
    /// moves at 0.4 s and the emphasis is set at 1.4 s. The slides run as their own coroutines, so
    /// they overlap rather than waiting on each other.
    /// </summary>
    IEnumerator ShowElements(bool isVictory)
    {
        var stagger = new WaitForSeconds(entryStaggerDelay);

        StartCoroutine(SlideInElement(statPageRect));
        
        yield return stagger;
        
        StartCoroutine(SlideInElement(avatarDisplayRect));

        yield return stagger;
        
        mvpCardPositioner.SetMover(mvpCardOnScreenMover);
        
        yield return new WaitForSeconds(delayBeforeVictoryEmphasis);

        PlayEmphasis(isVictory);
    }
    
    /// <summary>
    /// Lerps the X pivot from offscreenPivotX to 0.5 along entryCurve while the anchored X stays 0.
    /// A pivot of 1.7 places the rect 1.2 widths left of where 0.5 centres it on its anchor.
    /// </summary>
    private IEnumerator SlideInElement(RectTransform element)
    {
        SetZeroedPositionFromPivot(element, offscreenPivotX);
        var endPivot = 0.5f;

        for (float t = 0; t < entryDuration; t += Time.smoothDeltaTime)
        {
            SetZeroedPositionFromPivot(element, Mathf.Lerp(offscreenPivotX, endPivot, entryCurve.Evaluate(t / entryDuration)));
            yield return null;
        }

        SetZeroedPositionFromPivot(element, endPivot);
    }

    /// <summary>
    /// Stopping coroutines also halts ShowElements, so everything it would still have done is
    /// applied here directly.
    /// </summary>
    public void SkipToSequenceEnd()
    {
        StopAllCoroutines();
        SetZeroedPositionFromPivot(statPageRect, .5f);
        SetZeroedPositionFromPivot(avatarDisplayRect, .5f);

        // A zero duration makes the card jump rather than glide, but only when the mover is a
        // PositionCardInRect.
        if (mvpCardOnScreenMover is PositionCardInRect cardInRect)
        {
            cardInRect.OverwriteDuration(0f);
        }

        mvpCardPositioner.SetMover(mvpCardOnScreenMover);

        // Plays the emphasis state at normalized time 1, which is its last frame.
        emphasisAnimator.Play(didThisPlayerWin ? "VictoryEmphasis" : "LossEmphasis", 0, 1f);
    }

    void SetupMotionStartPositions()
    {
        SetZeroedPositionFromPivot(statPageRect, offscreenPivotX);
        SetZeroedPositionFromPivot(avatarDisplayRect, offscreenPivotX);
    }

    private void SetZeroedPositionFromPivot(RectTransform rect, float pivotX)
    {
        rect.SetPivotX(pivotX);
        rect.SetAnchoredPosX(0f);
    }

    public void PlayEmphasis(bool isVictory)
    {
        emphasisAnimator.SetInteger(VictoryAnimHash, isVictory ? 1 : 0);
    }
}

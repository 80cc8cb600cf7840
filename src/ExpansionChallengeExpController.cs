/*
 * Shows the player's challenge experience as a rank number, an in-rank count and a progress bar.
 * Initialize either applies the server data right away or waits for one server update that has
 * profile data. SetData snaps or tweens from the last shown experience to the new capped total.
 * Every tween step goes through SetExp, which redraws the bar and calls UpdateRank to relabel
 * ranks and play level-up effects when the rank changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LANNOLIX.Audio.API;
using LANNOLIX.Coroutines;
using LANNOLIX.GameSettings;
using LANNOLIX.Localization;
using UnityEngine;

public class ExpansionChallengeExpController : MonoBehaviour
{
    [Header("References")] 
    
    public RectTransform? progressBar;
    [SerializeField]
    private List<ParticleSystem>? barFillingFX;
    [SerializeField]
    private List<ParticleSystem>? levelUpFX;
    
    public LocText? rankText;
    public LocText? nextRankText;
    public LocText? expText;

    public GameObject? challengeUnfinishedHolder;
    public GameObject? challengeFinishHolder;
    
    /// <summary>
    /// The bar's anchorMax.x at zero progress; progress fills the remaining span up to 1.
    /// </summary>
    public float minProgressBarMaxX;
    
    [Header("Variables")]
    
    public float gainExpDurationInSeconds = 1f;
    /// <summary>
    /// -1 means nothing has been shown yet, so the first SetData never matches it and always draws.
    /// </summary>
    private int currentExp = -1;
    private int currentRank = -1;
    
    public void Initialize(ExpansionChallengeServerData data)
    {
        // wait for this value to not be null first
        if (data.profileData == null)
        {
            // Removing before adding keeps repeated Initialize calls from subscribing twice.
            data.onServerUpdate -= SetInitialValues;
            data.onServerUpdate += SetInitialValues;
            return;
        }
        
        SetInitialValues(data);
    }

    private void SetInitialValues(ExpansionChallengeServerData data)
    {
        // Unsubscribes itself so it applies only the first usable update, with snap set so there
        // is no tween.
        data.onServerUpdate -= SetInitialValues;
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SetData(data, true));
    }

    public IEnumerator SetData(ExpansionChallengeServerData data, bool snap = false)
    {
        // Capped at the maximum rank's experience. With 10 ranks at 1000 each and 12500 earned,
        // the bar shows 10000.
        int expAmount = Mathf.Min(data.highestTotalRanks * data.expPerRank, data.currentExp);
        
        if (currentExp == expAmount)
        {
            yield break;
        }

        // Snapping, or a target of zero, sets the value directly with no effects or sound.
        if (snap || expAmount == 0)
        {
            SetExp(expAmount, data, false);
        }
        else
        {
            // Play bar filling FX
            _CoreUtils.PlayParticleSystems(barFillingFX);
            MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.progressBarLoop);
            // The tween starts from currentExp, and each step calls SetExp with level-up effects
            // on.
            Tween tween = DOTween.To(() => currentExp, value => SetExp(value, data, true), expAmount, gainExpDurationInSeconds)
                .SetEase(Ease.InOutCubic);

            yield return tween.WaitForKill();
            
            // Stop bar filling FX
            _CoreUtils.StopParticleSystems(barFillingFX);
            MainMenuAudioCollection.instance?.progressBarLoop.Stop();
        }

        challengeUnfinishedHolder!.SetActive(!data.challengeFinished);
        challengeFinishHolder!.SetActive(data.challengeFinished);
    }

    public void SetExp(int newAmount, ExpansionChallengeServerData serverData, bool playLevelUpFX)
    {
        currentExp = newAmount;
        // Example: expPerRank 1000 and 2350 earned gives 350 in this rank and progress 0.35. With
        // minProgressBarMaxX 0.1, anchorMax.x = 0.1 + 0.9 × 0.35 = 0.415.
        int expInThisRank = newAmount % serverData.expPerRank;
        expText!.SetTextByIDFormat(expText.startResourceId, expInThisRank, serverData.expPerRank);
            
        float progress = (float)expInThisRank / serverData.expPerRank;

        float progressBarProgressBased = (1 - minProgressBarMaxX) * progress;
        
        progressBar!.SetAnchorMaxX(minProgressBarMaxX + progressBarProgressBased);
        // A zero width delta makes the anchors alone set the bar's width.
        progressBar!.SetSizeDeltaX(0);
        UpdateRank(serverData, playLevelUpFX);
    }

    private void UpdateRank(ExpansionChallengeServerData serverData, bool playLevelUpFX)
    {
        // Integer rank from total experience, so 2999 of 1000 per rank is rank 2 and 3000 is rank
        // 3 with an empty bar.
        int thisRank = Mathf.FloorToInt((float)currentExp / serverData.expPerRank);
        
        rankText!.SetTextByIDFormat(rankText.startResourceId, thisRank);
        nextRankText!.SetTextByIDFormat(nextRankText.startResourceId, thisRank + 1);

        // Effects play only during tweened updates when the rank actually changed, and never at
        // zero experience.
        if (playLevelUpFX && currentExp > 0 && thisRank != currentRank)
        {
            MainMenuAudioCollection.instance?.progressBarLoop.Stop();
            _CoreUtils.PlayParticleSystems(levelUpFX);
        }

        currentRank = thisRank;
    }
}

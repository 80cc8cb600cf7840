/*
 * Shows the player's expansion challenge rank, the progress toward the next rank as a fill bar,
 * and a notification badge. Refresh reads total XP and XP per level from the challenge manager's
 * profile and caps XP at the last tier. It then either writes the value straight to the UI through
 * SetUI or tweens it there through the AnimateValueChange coroutine. currentExp and currentRank
 * hold what is on screen, so SetUI rewrites the rank text only when the rank changes. The badge is
 * hidden while the bar animates, and after any snap or finished animation it shows when a tier
 * reward is collectable or a cached quest is complete but unclaimed.
 */
using UnityEngine;
using LANNOLIX.Localization;
using System.Collections;
using DG.Tweening; using DG.Tweening.Core; using System.Collections.Generic; using RainierClientSDK.source.Quest; using SharedLogicUtils.DataTypes.Quest;

public class ExpansionChallengeRankDisplay : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private LocText rankTxt;

    [SerializeField]
    private RectTransform fillBar;

    [SerializeField]
    private List<ParticleSystem> barFillingFX;

    [SerializeField]
    private List<ParticleSystem> levelUpFX;

    [SerializeField]
    private CanvasGroup[] notificationGroups;
    /// <summary>
    /// Anchor max X of the bar at zero progress; SetUI maps progress from 0 to 1 onto the range
    /// from this value to 1.
    /// </summary>
    [SerializeField]
    private float minFillBarMaxX;

    [Header("Variables")]
    [SerializeField]
    private float gainExpDurationInSeconds = 0.5f;

    [SerializeField]
    private float notificationFadeInDurationInSeconds = 0.50f;
    
    [SerializeField]
    private AnimationCurve notificationFadeInCurve;
    

    /// <summary>
    /// The XP value the UI currently shows; the tween starts from it and SetUI overwrites it on
    /// every step.
    /// </summary>
    private int currentExp;

    private int currentRank;

    /// <summary>
    /// Set from the profile's xpPerLevel and kept at its previous value when the profile is null;
    /// at zero SetUI leaves the rank at 0 and the bar empty.
    /// </summary>
    private int expPerRank;

    /// <summary>
    /// Non-null while the bar animates, and UpdateNotification returns early while it is set.
    /// </summary>
    private Coroutine animateExpBarCoroutine;

    private TweenerCore<int, int, DG.Tweening.Plugins.Options.NoOptions> animateValueChangeTween;

    private Coroutine animateNotificationCoroutine;

    private bool showingNotification;

    void Awake()
    {
        // currentRank is still 0 here, so the text shows rank 0 until the first Refresh.
        rankTxt.SetTextByIDFormat(rankTxt.startResourceId, currentRank);
    }

    private void OnEnable()
    {
        if (ManagerSingleton<ExpansionChallengeManager>.instance)
        {
            ManagerSingleton<ExpansionChallengeManager>.instance.OnUpdateProfile += OnUpdateProfile;
        }
        if (ManagerSingleton<QuestManager>.instance)
        {
            ManagerSingleton<QuestManager>.instance.OnQuestsUpdated += OnQuestsUpdated;
        }
        
        // Snaps to the current values without animation, because the events are unsubscribed while
        // disabled and updates may have been missed.
        Refresh(true);
    }

    private void OnDisable()
    {
        if (ManagerSingleton<ExpansionChallengeManager>.instance)
        {
            ManagerSingleton<ExpansionChallengeManager>.instance.OnUpdateProfile -= OnUpdateProfile;
        }
        if (ManagerSingleton<QuestManager>.instance)
        {
            ManagerSingleton<QuestManager>.instance.OnQuestsUpdated -= OnQuestsUpdated;
        }
        if (animateExpBarCoroutine != null)
        {
            // Checked before StopValueChangeAnimation because that call clears the coroutine
            // handle.
            _CoreUtils.StopParticleSystems(barFillingFX);
        }
        StopValueChangeAnimation();
    }

    private void OnUpdateProfile()
    {
        Refresh(false);
    }
    
    private void OnQuestsUpdated()
    {
        Refresh(false);
    }

    private void Refresh(bool snap)
    {
        int exp = 0;
        int numTiers = 0;
        if (ManagerSingleton<ExpansionChallengeManager>.instance.ProfileData != null)
        {
            exp = ManagerSingleton<ExpansionChallengeManager>.instance.ProfileData.expansionChallengeTotalXP;
            expPerRank = ManagerSingleton<ExpansionChallengeManager>.instance.ProfileData.xpPerLevel;
        }
        if(ManagerSingleton<ExpansionChallengeManager>.instance.LoadedChallengeData != null && ManagerSingleton<ExpansionChallengeManager>.instance.LoadedChallengeData.expansionTiers != null)
        {
            numTiers = ManagerSingleton<ExpansionChallengeManager>.instance.LoadedChallengeData.expansionTiers.Count - 1;
        }
        // Caps XP at the top rank: 5 tiers and 100 XP per rank give a cap of 4 * 100 = 400, so 430
        // XP shows as rank 4 with an empty bar.
        exp = Mathf.Min(numTiers * expPerRank, exp);

        // Zero or unchanged XP is applied instantly; otherwise the bar animates from currentExp,
        // also downward when the new value is lower.
        if (snap || exp == 0 || exp == currentExp)
        {
            SetUI(exp, false);
            UpdateNotification();
        }
        else
        {
            // Kills any running tween first so that two tweens never drive SetUI at once.
            StopValueChangeAnimation();
            animateExpBarCoroutine = StartCoroutine(AnimateValueChange(exp));
        }
    }

    private void StopValueChangeAnimation()
    {
        if (animateValueChangeTween != null)
        {
            animateValueChangeTween.Kill();
            animateValueChangeTween = null;
        }
        if (animateExpBarCoroutine != null)
        {
            StopCoroutine(animateExpBarCoroutine);
            animateExpBarCoroutine = null;
        }
    }

    public IEnumerator AnimateValueChange(int endExp)
    {
        HideNotification();
        _CoreUtils.PlayParticleSystems(barFillingFX);
        // Tweens an int from currentExp to endExp, with every step going through SetUI with
        // level-up effects, so crossing a rank boundary mid-tween updates the text and plays
        // levelUpFX.
        animateValueChangeTween = DOTween.To(() => currentExp, exp => SetUI(exp, true), endExp, gainExpDurationInSeconds).SetEase(Ease.InOutCubic);
        // Waits until the tween is killed; if StopValueChangeAnimation stops this coroutine first,
        // the lines below never run.
        yield return animateValueChangeTween?.WaitForKill();
        
        animateValueChangeTween = null;
        // Cleared before UpdateNotification, which returns early while this handle is set.
        animateExpBarCoroutine = null;
        _CoreUtils.StopParticleSystems(barFillingFX);
        UpdateNotification();
    }

    private void SetUI(int exp, bool playLevelUpFX)
    {
        currentExp = exp;
        int newRank = 0;
        float fillBarPercentage = 0;
        if (expPerRank > 0)
        {
            // Example: 250 XP at 100 per rank gives rank 2 and fill 0.5, and with minFillBarMaxX
            // 0.1 the anchor max X becomes 0.1 + 0.9 * 0.5 = 0.55.
            newRank = currentExp / expPerRank;
            fillBarPercentage = (float)currentExp % expPerRank / expPerRank;
        }

        if (currentRank != newRank)
        {
            currentRank = newRank;
            rankTxt.SetTextByIDFormat(rankTxt.startResourceId, currentRank);
            if(playLevelUpFX)
            {
                _CoreUtils.PlayParticleSystems(levelUpFX);
            }
        }
        
        float fillBarMaxXDelta = (1f - minFillBarMaxX) * fillBarPercentage;
        fillBar.SetAnchorMaxX(minFillBarMaxX + fillBarMaxXDelta);
        // A zero size delta makes the bar's width follow its anchors alone.
        fillBar.SetSizeDeltaX(0);
    }

    private void UpdateNotification()
    {
        // No badge decision is made mid-animation; AnimateValueChange calls back here when it
        // ends.
        if (animateExpBarCoroutine != null)
        {
            return;
        }
        bool shouldShowNotification = false;
        
        //Notification Reason Check
        //For when the tier was set to Owned and reward is pending, but just didn't claim
        if(ManagerSingleton<ExpansionChallengeManager>.instance && ManagerSingleton<ExpansionChallengeManager>.instance.GetTierRewardsInfoForExpansionChallenge(null, null).NumberOfCollectableRewards > 0)
        {
            shouldShowNotification = true;
        }
        
        //Quest Pending Claim Reward Check
        if (!shouldShowNotification)
        {
            if (ManagerSingleton<QuestManager>.instance)
            {
                List<BaseQuestData> questDatas = new List<BaseQuestData>();
                // Fills questDatas from the SDK's quest cache, and the loop stops at the first
                // quest that is complete and not claimed.
                RainierClientSDK.source.Quest.Quest.GetCachedQuests(ref questDatas);
                for (int q = 0; q < questDatas.Count; q++)
                {
                    if(questDatas[q] != null && !questDatas[q].isClaimed && questDatas[q].GetIsQuestComplete())
                    {
                        shouldShowNotification = true;
                        break;
                    }
                }
            }
        }

        if(shouldShowNotification)
        {
            // Starts the fade only on a change from hidden to shown, so repeated refreshes while
            // shown do not restart it.
            if(!showingNotification)
            {
                if (animateNotificationCoroutine != null)
                {
                    StopCoroutine(animateNotificationCoroutine);
                    animateNotificationCoroutine = null;
                }
                showingNotification = true;
                animateNotificationCoroutine = StartCoroutine(FadeInNotification());
            }
        }
        else
        {
            if (animateNotificationCoroutine != null)
            {
                StopCoroutine(animateNotificationCoroutine);
                animateNotificationCoroutine = null;
            }
            // Sets alpha to 0 at once, with no fade out.
            HideNotification();
        }
    }

    private void HideNotification()
    {
        showingNotification = false;
        SetNotificationAlpha(0f);
    }

    /// <summary>
    /// Drives alpha through notificationFadeInCurve over notificationFadeInDurationInSeconds,
    /// advancing by frame time.
    /// </summary>
    private IEnumerator FadeInNotification()
    {
        float time = 0f;
        while (time < notificationFadeInDurationInSeconds)
        {
            time += Time.deltaTime;
            float percentage = time / notificationFadeInDurationInSeconds;
            SetNotificationAlpha(notificationFadeInCurve.Evaluate(percentage));

            // percentage can pass 1 on the last frame, so the curve is sampled beyond 1 once
            // before the coroutine ends.
            if (percentage >= 1f)
            {
                animateNotificationCoroutine = null;
                yield break;
            }
            yield return null;
        }
        // Reached only when the duration is zero or less, because otherwise the check above always
        // exits first.
        SetNotificationAlpha(notificationFadeInCurve.Evaluate(1f));
    }

    private void SetNotificationAlpha(float alpha)
    {
        if (notificationGroups != null)
        {
            for (int i = 0; i < notificationGroups.Length; i++)
            {
                // Unity's null check skips unassigned or destroyed groups.
                if(notificationGroups[i])
                {
                    notificationGroups[i].alpha = alpha;
                }
            }
        }
    }
}

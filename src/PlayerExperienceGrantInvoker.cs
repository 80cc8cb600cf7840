/*
 * Animates the player's prestige experience bar when the screen loads. Start reads cached prestige
 * info, loads tier rules from config, and fetches the pending state from the server. It then
 * compares current against pending level, tier and experience to play bar fills, level-up music
 * and the level-up overlay. Last, it finalizes the claim and starts the expansion challenge XP
 * award. SetXpBarFill alone writes fillPercent, and FillXpBar starts from it, so each fill
 * continues from where the previous one left the bar. The main menu is marked busy under one key
 * while this runs and released before each early return or when the final fill completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using RainierClientSDK.source;
using RainierClientSDK.source.Prestige;
using SharedLogicUtils;
using SharedLogicUtils.Config;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Prestige;
using TMPro;
using LANNOLIX.Audio.API;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using PrestigeInfo = RainierClientSDK.source.Prestige.PrestigeQuery.PrestigeInfo;
using RainierClientSDK.source.ExpansionChallenge;
using UnityEngine;
using UnityEngine.Events;
using Component = UnityEngine.Component;

public class PlayerExperienceGrantInvoker : MonoBehaviour
{
    // Constant strings local to this class.
    private const string PRESTIGE_ID = "Prestige";

    [SerializeField]
    private UnityEngine.RectTransform xpFillBar;
    [SerializeField]
    private LevelHex tierHex;

    [SerializeField]
    private AnimationCurve levelFillCurve;
    [SerializeField]
    private float xpFillDuration = 1.0f;
    [SerializeField]
    private List<ParticleSystem> levelFillFX;

    /// <summary>
    /// Anchor max X of the bar at zero fill; SetXpBarFill spreads 0..1 over the range from this
    /// value up to 1.
    /// </summary>
    [SerializeField]
    private float minLevelFillMaxX;
    [SerializeField]
    private float minProfileLevelFillMaxX;

    [HeaderAttribute("Settings")]
    [SerializeField]
    private float responseTimeAfterScreenLoad = 0.5f;

    [HeaderAttribute("External References")]
    [SerializeField]
    private LevelUpTransitionOverlay levelUpMenu;
    [SerializeField]
    private UnityEngine.RectTransform profileXpFillBar;
    [SerializeField]
    private LevelHex profileTierHex;
    [SerializeField]
    private LANNOLIX.Localization.LocText profileXpText;
    [SerializeField]
    HUBLeagueTowerController leagueTowerController;

    [HeaderAttribute("Optional References")]
    [SerializeField]
    private LANNOLIX.Localization.LocText playScreenXpText;

    [HeaderAttribute("Expansion Challenge Reference")]
    [SerializeField]
    private ExpansionChallengeServerData serverData;
    
    // Configuration strings
    private readonly string levelDataConfigName = "prestige-level-data";
    /// <summary>
    /// Name and version are used both to fetch the config document and to parse PrestigeSettings
    /// out of it; the key selects the entry.
    /// </summary>
    private readonly string levelDataConfigVersion = "0.0";
    private readonly string levelDataConfigKey = "Primary";

    // Member variables
    private PrestigeSettings levelUpTierData = null;
    /// <summary>
    /// Last value given to SetXpBarFill, and the start point of the next FillXpBar animation.
    /// </summary>
    private float fillPercent = 0.0f;
    /// <summary>
    /// Static, so it is shared by all instances; holds the XP still needed as computed by the
    /// latest GetBarFillPercentForXp call, for the debug text.
    /// </summary>
    private static int debugExpToNextLevel;

    // One time debug menu creations for playflow testing
    private static bool oneTimeDebugCreated = false;
    /// <summary>
    /// Static prestige snapshot shared by all instances; Start overwrites it and the debug
    /// coroutines refresh it.
    /// </summary>
    private static PrestigeInfo cachedPrestige;

    /// <summary>
    /// Only sets the static flag, so only the first Start in the process reaches this.
    /// </summary>
    private void CreateOneTimeDebugMenus()
    {
        oneTimeDebugCreated = true;
    }

    /// <summary>
    /// Polls the task once per frame, then stores its result as the shared snapshot and has the
    /// debug overlay redraw its messages.
    /// </summary>
    private IEnumerator CompleteDebugSet(Task<PrestigeInfo> setCurrentPrestigeTask)
    {
        while (!setCurrentPrestigeTask.IsCompleted)
        {
            yield return null;
        }

        cachedPrestige = setCurrentPrestigeTask.Result;
        MonoSingleton<DebugLayover>.instance.EasyDebug.RefreshActiveMessages();
    }

    /// <summary>
    /// Same flow as CompleteDebugSet, but this starts the server fetch itself and reports errors to
    /// HandleDebugSetError.
    /// </summary>
    private IEnumerator GetCurrentPrestigeInfo()
    {
        Task<PrestigeInfo> getCurrentPrestigeTask = RainierClientSDK.source.Prestige.Prestige.GetPrestigeInfoAsync(HandleDebugSetError, true);
        while (!getCurrentPrestigeTask.IsCompleted)
        {
            yield return null;
        }

        cachedPrestige = getCurrentPrestigeTask.Result;
        MonoSingleton<DebugLayover>.instance.EasyDebug.RefreshActiveMessages();
    }

    /// <summary>
    /// Appends the remaining-XP figure directly after the snapshot's ToString text, with no
    /// separator.
    /// </summary>
    private string GetDebugPrestigeInfo()
    {
        string prestigeString = cachedPrestige.ToString();
        prestigeString += "Experience To Next Level On Match Start: " + debugExpToNextLevel;
        return prestigeString;
    }

    private void HandleDebugSetError(ErrorResponse err)
    {

    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so every yield below spreads the server and
    /// config waits across frames.
    /// </summary>
    IEnumerator Start()
    {
        if (!oneTimeDebugCreated)
            CreateOneTimeDebugMenus();

        // The menu is marked busy only outside the FTUE, while the release calls below run either
        // way.
        if (!ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(true, PRESTIGE_ID);
        }

        // A cached CurrentLevel of 0 is treated as not yet loaded and triggers a server fetch.
        cachedPrestige = RainierClientSDK.source.Prestige.Prestige.GetCachedInfo();

        //Ensure we have prestige data
        if (cachedPrestige.CurrentLevel == 0)
        {
            Task<PrestigeInfo> getInitialPrestigeTask = RainierClientSDK.source.Prestige.Prestige.GetPrestigeInfoAsync(HandleLevelClaimError, true);
            while (!getInitialPrestigeTask.IsCompleted)
            {
                yield return null;
            }
            // On fault or cancel this falls back to the cache again, which may still report level
            // 0.
            cachedPrestige = (getInitialPrestigeTask.IsFaulted || getInitialPrestigeTask.IsCanceled) ? RainierClientSDK.source.Prestige.Prestige.GetCachedInfo() : getInitialPrestigeTask.Result;
        }

        // Both hexes show the pre-match level and tier before any animation plays.
        tierHex.SetupHex((int)cachedPrestige.CurrentLevel, (int)cachedPrestige.CurrentPrestigeTier);
        profileTierHex.SetupHex((int)cachedPrestige.CurrentLevel, (int)cachedPrestige.CurrentPrestigeTier);

        // Setup experience bar
        SetXpBarFill(0.0f);

        // Get pending rewards for next prestige level up
        Task<SortedDictionary<int, List<LevelRewards>>> calculateRewardTask = RainierClientSDK.source.Prestige.Prestige.CalculateExperienceAndRewardsAsync(HandleLevelClaimError);
        while (!calculateRewardTask.IsCompleted)
        {
            yield return null;
        }
        // A failed or cancelled reward calculation leaves pendingRewards null, and that null is
        // passed on to the overlay unchanged.
        SortedDictionary<int, List<LevelRewards>> pendingRewards = (calculateRewardTask.IsFaulted || calculateRewardTask.IsCanceled) ? null : calculateRewardTask.Result;

        // Get prestige tier based rules
        if (ConfigManager.instance == null)
        {
            // Without a config manager there are no tier rules, so the busy mark is released and
            // the bar stays empty with no claim finalized.
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);
            yield break;
        }

        // The document fetch is awaited before the value is parsed under the same name and
        // version; both error callbacks do nothing.
        Task<ConfigDocument> configDocumentTask = ConfigManager.GetDocumentAsync(levelDataConfigName, levelDataConfigVersion, response =>
        {

        });
        yield return configDocumentTask.AsIEnumerator();
        Task<PrestigeSettings> configParseTask = ConfigManager.instance.GetServicesConfigLoader().GetValueAsync<PrestigeSettings>(levelDataConfigName, levelDataConfigVersion, levelDataConfigKey, response =>
        {

        });
        yield return configParseTask.AsIEnumerator();
        // Result is read only after the task has been awaited through AsIEnumerator.
        levelUpTierData = configParseTask.Result;

        if (levelUpTierData == null)
        {
            // Without tier rules no fill can be computed, so loading ends here with the busy mark
            // released.
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);
            yield break;
        }

        // Setup fill bar to the currently fetched value so that the fill bar isn't animated on load
        SetXpBarFill(GetBarFillPercentForXp(GetPrestigeDataForTier(levelUpTierData.PrestigeLevelData, (int)cachedPrestige.CurrentPrestigeTier), (int)cachedPrestige.CurrentLevel, (int)cachedPrestige.CurrentLevelExperience));

        // Call server to get pending states
        Task<PrestigeInfo> getPrestigeInfoTask = RainierClientSDK.source.Prestige.Prestige.GetPrestigeInfoAsync(HandleLevelClaimError, true);
        // A second fetch returns the pending state of the match; on failure the cached info is
        // used and pending fields come from it.
        while (!getPrestigeInfoTask.IsCompleted)
        {
            yield return null;
        }
        PrestigeInfo currPrestige = (getPrestigeInfoTask.IsFaulted || getPrestigeInfoTask.IsCanceled) ? RainierClientSDK.source.Prestige.Prestige.GetCachedInfo() : getPrestigeInfoTask.Result;
        // Rules are chosen by the current tier, which is right for fills within the current tier.
        PrestigeLevelData currPrestigeInfo = GetPrestigeDataForTier(levelUpTierData.PrestigeLevelData, (int)currPrestige.CurrentPrestigeTier);

        // If no pending level, just set profile text and bar fill
        if (currPrestige.PendingMatchExperience == 0)
        {
            // No overlay will run on this path, so league progress is updated here directly.
            if (leagueTowerController)
            {
                leagueTowerController.RankUpSetLeagueProgress();
            }
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);
            yield break;
        }

        // Delay based upon visual load of the screen and animations upon transition
        yield return new WaitForSeconds(responseTimeAfterScreenLoad);

        // Levels to animate within the tier. For example, current 3 and pending 5 give 2 full
        // fills before the partial one.
        int levelChange = (int)(currPrestige.PendingLevel - currPrestige.CurrentLevel);
        // A tier change counts only when a pending tier is set (non-zero) and differs from the
        // current one; a pending tier of 0 never counts.
        bool prestigeUp = currPrestige.PendingPrestigeTier > 0 && currPrestige.CurrentPrestigeTier != currPrestige.PendingPrestigeTier;
        // Neither a prestige up nor a level up occurred
        if (!prestigeUp && (currPrestige.PendingLevel == 0 || currPrestige.PendingLevel == currPrestige.CurrentLevel))
        {
            // Fills within the same level to the pending experience; the busy mark is released
            // after the fill has finished.
            yield return FillXpBar(GetBarFillPercentForXp(currPrestigeInfo, (int)currPrestige.CurrentLevel, (int)currPrestige.PendingLevelExperience), null);

            if (leagueTowerController)
            {
                leagueTowerController.RankUpSetLeagueProgress();
            }
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);
        }
        else
        {
            // Fill out the fill bar for each level, and display the transition menu upon full
            if (!prestigeUp)
            {
                // Each pass fills to full and then resets; the effect plays only after the last
                // pass. With levelChange 2 this gives fill, reset, fill, effect, reset, then the
                // final partial fill. Zero or a negative value skips the loop.
                for (int i = 0; i < levelChange; ++i)
                {
                    yield return FillXpBar(1.0f, null);

                    if (i == (levelChange - 1))         // レベルゲイン
                    {
                        yield return PlayLevelUpBarEffect();
                    }

                    // Resets the bar, because the next FillXpBar starts from fillPercent.
                    SetXpBarFill(0.0f);
                }

                // Last fill bar call to finish on the final level
                yield return FillXpBar(GetBarFillPercentForXp(currPrestigeInfo, (int)currPrestige.PendingLevel, (int)currPrestige.PendingLevelExperience), () =>
                {
                    // Runs once the bar reaches its final value. It releases the menu, then opens
                    // the overlay with the old and new levels, the unchanged tier, the prestige
                    // flag false, and the rewards.
                    ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);
                    levelUpMenu.SetupForNewLevel((int)currPrestige.CurrentLevel, (int)currPrestige.PendingLevel, (int)currPrestige.CurrentPrestigeTier, false, pendingRewards, leagueTowerController ? leagueTowerController.RankUpSetLeagueProgress : (Action)null);
                });
                // FillXpBar runs its callback before it returns, so the profile hex updates after
                // the overlay has been set up.
                profileTierHex.SetupHex((int)currPrestige.PendingLevel, (int)currPrestige.CurrentPrestigeTier);
            }
            else // prestige up
            {
                // The cap comes from the current tier, because the bar must first run out that
                // tier's remaining levels.
                int levelCap = GetPrestigeDataForTier(levelUpTierData.PrestigeLevelData, (int)currPrestige.CurrentPrestigeTier).LevelCap;
                // Runs from the current level to the cap inclusive. For example, current 8 and cap
                // 10 give three full fills. The effect plays at the cap only when the pending
                // level is 1.
                for (int i = (int)currPrestige.CurrentLevel; i <= levelCap; ++i)
                {
                    yield return FillXpBar(1.0f, null);

                    if (i == levelCap && currPrestige.PendingLevel == 1)        // And then prestige up...
                    {
                        yield return PlayLevelUpBarEffect();
                    }

                    SetXpBarFill(0.0f);
                }

                // Fill for each level gained after the prestige reset
                int numLevelsIncreasedPastPrestige = (int)currPrestige.PendingLevel - 1;
                // Levels reached in the new tier after level 1. For example, pending level 3 gives
                // 2 more fills, and pending level 1 gives none.
                for (int i = 0; i < numLevelsIncreasedPastPrestige; ++i)
                {
                    yield return FillXpBar(1.0f, null);

                    if (i == (numLevelsIncreasedPastPrestige - 1))
                    {
                        yield return PlayLevelUpBarEffect();
                    }

                    SetXpBarFill(0.0f);
                }

                // Last fill bar call to finish off with cumulative xp left
                PrestigeLevelData prestigeMetaData = GetPrestigeDataForTier(levelUpTierData.PrestigeLevelData, (int)currPrestige.PendingPrestigeTier);
                // The final fill uses the pending tier's rules, since the bar now shows progress
                // inside the new tier.
                yield return FillXpBar(GetBarFillPercentForXp(prestigeMetaData, (int)currPrestige.PendingLevel, (int)currPrestige.PendingLevelExperience), () =>
                {
                    ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);
                    // Same as the level-up path, but the overlay gets the pending tier and the
                    // prestige flag set to true.
                    levelUpMenu.SetupForNewLevel((int)currPrestige.CurrentLevel, (int)currPrestige.PendingLevel, (int)currPrestige.PendingPrestigeTier, true, pendingRewards, leagueTowerController ? leagueTowerController.RankUpSetLeagueProgress : (Action)null);
                });
                profileTierHex.SetupHex((int)currPrestige.PendingLevel, (int)currPrestige.PendingPrestigeTier);
            }
        }

        // Reached only when pending match experience was non-zero; it is awaited after the
        // animations so the claim is finalized last, and the earlier returns skip it.
        yield return RainierClientSDK.source.Prestige.Prestige.FinalizeClaimPrestigeInfoAsync(SharedLogicUtils.source.DataTypes.Analytics.ActionGroupType.CLAIM_MATCH_REWARDS, HandleLevelClaimError).AsIEnumerator();
        cachedPrestige = RainierClientSDK.source.Prestige.Prestige.GetCachedInfo();
        // Started through AnywhereCoroutine rather than this component and not awaited, so Start
        // finishes without it.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ProcessExpansionChallengeAwardFinalization());
	}

    /// <summary>
    /// Maps pct onto the range from the minimum up to 1; for example, min 0.1 and pct 0.5 give 0.1
    /// + 0.9 * 0.5 = 0.55. Setting the size delta X to 0 makes the anchors alone set the width.
    /// </summary>
    private void SetXpBarFill(float pct)
    {
        fillPercent = pct;

        // Fill bar on the practice profile
        float a = (1.0f - minLevelFillMaxX) * pct;
        xpFillBar.SetAnchorMaxX(minLevelFillMaxX + a);
        xpFillBar.SetSizeDeltaX(0);

        if (profileXpFillBar != null)
        {
            a = (1.0f - minProfileLevelFillMaxX) * pct;
            profileXpFillBar.SetAnchorMaxX(minProfileLevelFillMaxX + a);
            profileXpFillBar.SetSizeDeltaX(0);
        }
    }
    /// <summary>
    /// Waits for the award task to end in any state, then reloads expansion challenge profile data
    /// whatever the outcome.
    /// </summary>
    private IEnumerator ProcessExpansionChallengeAwardFinalization()
    {
        Task<AddXPToCurrentExpansionChallengeResult> finalizeTask = RainierClientSDK.source.ExpansionChallenge.ExpansionChallenge.AwardXPFromMatchToExpansionChallenge(err =>
        {

        });

        while (!finalizeTask.IsCompleted && !finalizeTask.IsCanceled && !finalizeTask.IsFaulted)
        {
            yield return null;
        }

        yield return serverData.GetProfileDataFromServer();
    }

    /// <summary>
    /// Error callback for every prestige call in Start; failures are handled there through the
    /// tasks' fault and cancel states.
    /// </summary>
    private void HandleLevelClaimError(ErrorResponse err)
    {

    }

    /// <summary>
    /// Starts the particles and looping audio, then eases from fillPercent to newPctFill along
    /// levelFillCurve over xpFillDuration. The callback runs before the effects stop.
    /// </summary>
    IEnumerator FillXpBar(float newPctFill, UnityAction fillCompleteCallback)
    {
        _CoreUtils.PlayParticleSystems(levelFillFX);
		// The null-conditional skips audio when no MainMenuAudioCollection exists.
		MainMenuAudioCollection.instance?.Play (MainMenuAudioCollection.instance.progressBarLoop);

        float startFill = fillPercent;
        // Time advances by smoothDeltaTime. If xpFillDuration is 0 or less, the loop never runs
        // and the bar jumps straight to the target.
        for (float t = 0.0f; t < xpFillDuration; t += Time.smoothDeltaTime)
        {
            float pct = levelFillCurve.Evaluate(t / xpFillDuration);
            SetXpBarFill(Mathf.Lerp(startFill, newPctFill, pct));
            yield return null;
        }

        // The last loop frame can stop short of the target, so the exact value is set here.
        SetXpBarFill(newPctFill);

        if (fillCompleteCallback != null)
        {
            fillCompleteCallback();
        }

        _CoreUtils.StopParticleSystems(levelFillFX);
		MainMenuAudioCollection.instance?.progressBarLoop.Stop ();
    }

    /// <summary>
    /// Besides returning the fraction, it writes "xp / required" to both texts and updates the
    /// debug remaining-XP value.
    /// </summary>
    float GetBarFillPercentForXp(PrestigeLevelData prestigeData, int currentLevel, int currentLevelXp)
    {
        RequiredExperienceData expRequirement = GetExperienceRequirementForLevel(prestigeData, currentLevel);

        profileXpText.SetTextByIDFormat(profileXpText.startResourceId, currentLevelXp, expRequirement.ExperienceRequired);
        if (playScreenXpText)
        {
            playScreenXpText.SetTextByIDFormat(playScreenXpText.startResourceId, currentLevelXp, expRequirement.ExperienceRequired);
        }


        debugExpToNextLevel = expRequirement.ExperienceRequired - currentLevelXp;
        // InverseLerp clamps to 0..1. For example, 250 of 1000 gives 0.25, and XP above the
        // requirement gives 1. A requirement of 0 gives 0.
        return Mathf.InverseLerp(0.0f, (float)expRequirement.ExperienceRequired, currentLevelXp);
    }

    /// <summary>
    /// Waits 0.75 s, switches to level-up music, and schedules a return to silence and then
    /// front-end music 4 s later. It does not wait for those 4 s, so the bar animation goes on.
    /// </summary>
    IEnumerator PlayLevelUpBarEffect()
    {
        yield return new WaitForSeconds(0.75f);
		GlobalAudioCollection.instance.SetMusicState (GlobalAudioCollection.MusicState.STG_LevelUp);
        AnywhereCoroutine.Instance.YieldForSeconds(4f, true).ThenExecute(Command.Obtain(() =>
        {
			GlobalAudioCollection.instance.SetMusicState (GlobalAudioCollection.MusicState.STG_Silence);
			GlobalAudioCollection.instance.SetMusicState (GlobalAudioCollection.MusicState.FrontEnd);
        }));
    }

    /// <summary>
    /// Expects at least one entry, sorted by ascending base level; entry i covers tiers from its
    /// base up to the next base. With bases 1, 5 and 10, tier 7 returns the second entry. Tier 12
    /// or tier 0 matches nothing in the loop and returns the last entry.
    /// </summary>
    public PrestigeLevelData GetPrestigeDataForTier(List<PrestigeLevelData> prestigeDataList, int prestigeTier)
    {
        int matchListSize = prestigeDataList.Count;
        for (int i = 0; i < matchListSize - 1; ++i)
        {
            if (prestigeTier == prestigeDataList[i].PrestigeSettingsBaseLevel || (prestigeTier > prestigeDataList[i].PrestigeSettingsBaseLevel && prestigeTier < prestigeDataList[i + 1].PrestigeSettingsBaseLevel))
            {
                return prestigeDataList[i];
            }
        }

        // Reaching here means that we are on the highest available prestige
        return prestigeDataList[matchListSize - 1];
    }

    /// <summary>
    /// At the tier's level cap this returns the last cadence entry; otherwise it does a range
    /// search on StartingLevel. With starts 1, 10, 20 and cap 30, level 15 gets the second entry
    /// and level 25 falls through to the last.
    /// </summary>
    public RequiredExperienceData GetExperienceRequirementForLevel(PrestigeLevelData prestigeTierInfo, int currLevel)
    {
        List<RequiredExperienceData> experienceRequirementList = prestigeTierInfo.RequiredExperienceCadence;

        int reqListSize = experienceRequirementList.Count;
        if (currLevel == prestigeTierInfo.LevelCap)
        {
            return experienceRequirementList[reqListSize - 1];
        }
        else
        {
            for (int i = 0; i < reqListSize - 1; ++i)
            {
                if (currLevel == experienceRequirementList[i].StartingLevel || (currLevel > experienceRequirementList[i].StartingLevel && currLevel < experienceRequirementList[i + 1].StartingLevel))
                {
                    return experienceRequirementList[i];
                }
            }
        }

        // This means there is updated data that should not have been encountered so just return the last level requirement data
        return experienceRequirementList[reqListSize - 1];
    }

    public RequiredExperienceData GetExperienceRequirement(List<PrestigeLevelData> prestigeDataList, int prestigeTier, int currLevel)
    {
        PrestigeLevelData prestigeTierInfo = GetPrestigeDataForTier(prestigeDataList, prestigeTier);
        return GetExperienceRequirementForLevel(prestigeTierInfo, currLevel);
    }

    /// <summary>
    /// Sums the XP over full bands below currLevel plus the levels reached in its own band. With
    /// starts 1 and 10 and requirements 100 and 200, level 12 gives 9*100 + 3*200 = 1500 and level
    /// 5 gives 5*100 = 500.
    /// </summary>
    public long GetCumulativeRequiredXpForNextLevel(List<RequiredExperienceData> expReqList, int currLevel)
    {
        long expRequired = 0;

        int reqListSize = expReqList.Count;
        for (int i = 0; i < reqListSize; ++i)
        {
            // Just reached the end of the list (or the prestige level) so just multiply the difference found on the increments for each level
            if (i == (reqListSize - 1))
            {
                expRequired += ((currLevel - expReqList[i].StartingLevel + 1) * expReqList[i].ExperienceRequired);
            }
            else if (currLevel >= expReqList[i + 1].StartingLevel)
            {
                int difference = expReqList[i + 1].StartingLevel - expReqList[i].StartingLevel;
                expRequired += (difference * expReqList[i].ExperienceRequired);
            }
            else if (currLevel >= expReqList[i].StartingLevel && currLevel < expReqList[i + 1].StartingLevel)
            {
                // Implies this is the excess exp left and multiply the difference found on the increments for remainder of the levels
                int level = (currLevel - expReqList[i].StartingLevel) + 1;
                expRequired += (level * expReqList[i].ExperienceRequired);
                break;
            }
            else
            {
                break;
            }
        }

        return expRequired;
    }

    /// <summary>
    /// Tiers run from 1 up to but not including the highest base level; with bases 1, 5 and 10 that
    /// is tiers 1 to 9. For each tier, totals are computed for every level from 1 through its cap.
    /// </summary>
    public void LogCumulativeXPOutput(List<PrestigeLevelData> allPrestigeLevels)
    {
        int maxTier = allPrestigeLevels[allPrestigeLevels.Count - 1].PrestigeSettingsBaseLevel;
        for (int i = 1; i < maxTier; ++i)
        {
            PrestigeLevelData currentPrestigeRules = GetPrestigeDataForTier(allPrestigeLevels, i);
            int levelCap = currentPrestigeRules.LevelCap;
            for (int j = 1; j <= levelCap; ++j)
            {
                long totalXpAccumulated = GetCumulativeRequiredXpForNextLevel(currentPrestigeRules.RequiredExperienceCadence, j);
            }
        }
    }
}

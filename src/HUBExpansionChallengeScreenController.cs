/*
 * Runs the hub screen for a time-limited expansion challenge. It coordinates a builder, a
 * server-data holder, a tier list, an experience bar, a quest list and a header, and it replays
 * animations whenever the server data changes. Initialization loads the challenge data,
 * initializes the server data and quests, and starts a watcher. The watcher waits until the
 * challenge end time, then polls the manager until a different challenge id appears and runs setup
 * again. Activation subscribes to server updates and applies the current state once; deactivation
 * unsubscribes. Button callbacks open reward, unlock and pass overlays, and the overlays' close
 * callbacks start the matching server coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AltUnityTester.AltUnityDriverTestScripts;
using RainierClientSDK.source.Commerce;
using RainierCompendium;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIXCommand;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HUBExpansionChallengeScreenController : HUBScreenController
{
    /// <summary>
    /// Retry interval once the end time has passed and no new challenge id has arrived yet. It is
    /// cached in fallbackSecondsTillNextUpdate, so each retry reuses one WaitForSeconds.
    /// </summary>
    private const float FALLBACK_SECONDS_TILL_NEXT_UPDATE = 10f;
    /// <summary>
    /// OpenChallengePass promotes the plus pass when at least this many tiers remain locked. For
    /// example, 40 total ranks with 20 unlocked leaves 20, which is at least 15, so the plus pass
    /// is promoted.
    /// </summary>
    private const int PREMIUM_PASS_PLUS_TIERS = 15;
    /// <summary>
    /// Set in Debug_CreateCommands and cleared in OnDestroy. The debug quest coroutines fall back
    /// to it when the current instance tests false or has no quests controller.
    /// </summary>
    private static HUBExpansionChallengeScreenController staticSelfForDebug;

    public ExpansionChallengeBuilder builder;
    public ExpansionChallengeServerData serverData;
    public ExpansionChallengeTiersController tiers;
    public ExpansionChallengeExpController exp;
    public DailyQuestsController quests;
    public ExpansionChallengeHeader header;

    [Header("LocIDs")] public string featureUnavailableTitle = "ec_title";
    public string featureUnavailableMessage = "feature_not_available";

    public override ScreenToReopen screenToReopen => ScreenToReopen.ExpansionChallenge;
    /// <summary>
    /// Becomes true once AnimateToNewState has passed the welcome step, whether or not the welcome
    /// overlay was shown. Nothing in this class resets it.
    /// </summary>
    public bool welcomeScreenDone { get; private set; }

    /// <summary>
    /// Highest unlocked rank whose unlock has already been handled. AnimateToNewState animates only
    /// when the server rank rises above it, and UpdateExpansionChallenge resets it to the current
    /// rank, so ranks already unlocked at load are never animated.
    /// </summary>
    private int processedUnlockedTier;
    /// <summary>
    /// Set when a server update arrives while an animation is running. The running
    /// AnimateToNewState restarts itself once at its end, so several updates during one animation
    /// collapse into a single rerun.
    /// </summary>
    private bool animateToNewStateAgain;
    /// <summary>
    /// Non-null while AnimateToNewState runs; OnServerUpdate uses it to tell whether to start a new
    /// run or only flag a rerun.
    /// </summary>
    private Coroutine currentAnimation;
    /// <summary>
    /// Handle to the end-time watcher, kept so that a later UpdateExpansionChallenge can stop the
    /// old watcher before starting a new one.
    /// </summary>
    private Coroutine updateExpansionChallengeCoroutine;

    private WaitForSeconds fallbackSecondsTillNextUpdate = new WaitForSeconds(FALLBACK_SECONDS_TILL_NEXT_UPDATE);

    /// <summary>
    /// Looked up again through the main menu controller on every access.
    /// </summary>
    private OverlayManager overlays =>
        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays;

    #region Setup

    /// <summary>
    /// Loads the challenge data and starts the watcher first. It then counts the instance,
    /// registers the debug instance and starts the debug quest coroutine, and calls the base
    /// initializer last.
    /// </summary>
    public override void Initialize()
    {
        UpdateExpansionChallenge();

        instancesInitialized++;
        Debug_CreateCommands();

        base.Initialize();
    }

    /// <summary>
    /// Incremented in Initialize and decremented in OnDestroy.
    /// </summary>
    private static int instancesInitialized = 0;

    /// <summary>
    /// Order matters. The builder comes first because maxTier and endDate are read from it. The
    /// server data comes next because the quests are initialized from it. processedUnlockedTier is
    /// set last, from the freshly initialized server data.
    /// </summary>
    private void UpdateExpansionChallenge()
    {
        // Initialize the builder with the latest challenge data
        builder.Initialize(this);

        // Server Data
        var maxTier = builder != null && builder.LoadedChallengeData != null ? builder.LoadedChallengeData.expansionTiers.Count - 1 : 0;
        // maxTier is a zero-based index: ten tiers give 9, and with no loaded challenge data it is
        // 0.
        serverData.Initialize(maxTier);

        // Quests
        quests.Initialize(serverData);

        // When the Data is finished, setup a timer to refresh
        if (updateExpansionChallengeCoroutine != null)
        {
            // Stops the previous watcher so that repeated setup runs leave only one end-time
            // watcher active.
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(updateExpansionChallengeCoroutine);
            updateExpansionChallengeCoroutine = null;
        }

        // Started on the AnywhereCoroutine unmanaged runner rather than through this component's
        // own StartCoroutine.
        updateExpansionChallengeCoroutine =
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(
                UpdateExpansionChallengeAtDateTime(builder.endDate));

        // Marks every tier already unlocked at this point as handled, so only later unlocks
        // trigger the tier animation.
        processedUnlockedTier = serverData.highestUnlockedRank;
    }

    /// <summary>
    /// Works in three phases. While more than a minute remains, it polls once per second. In the
    /// last minute it polls every frame, so it reacts on the first frame past the end. After that
    /// it refreshes and retries until a new challenge id appears. For example, an end 90 s away
    /// gives about 30 one-second waits, followed by about 60 s of per-frame checks.
    /// </summary>
    public IEnumerator UpdateExpansionChallengeAtDateTime(System.DateTime updateTime)
    {
        var waitOneSecond = new WaitForSeconds(1f);

        var timeLeft = updateTime - System.DateTime.UtcNow;
        while (timeLeft.TotalMinutes > 1)
        {
            yield return waitOneSecond;
            timeLeft = updateTime - System.DateTime.UtcNow;
        }

        // Ticks above zero means the end time has not yet been reached.
        while (timeLeft.Ticks > 0)
        {
            yield return null;
            timeLeft = updateTime - System.DateTime.UtcNow;
        }

        // While we don't have a new challenge id loaded, wait and check again.
        // This will hopefully only happen a few times before we get the new challenge.
        while (true)
        {
            // Asks the manager to refresh the profile and challenge data before each id
            // comparison.
            yield return ManagerSingleton<ExpansionChallengeManager>.instance.UpdateArchiveProfileAndChallengeData();
            // Leaves the loop once the manager has a profile and either the local profile is
            // missing or its challenge id differs. A matching id means the old challenge is still
            // being served, so it waits the fallback interval and tries again.
            if (ManagerSingleton<ExpansionChallengeManager>.instance.ProfileData != null &&
                (serverData.profileData == null ||
                 serverData.profileData.currentExpansionChallengeId !=
                 ManagerSingleton<ExpansionChallengeManager>.instance.ProfileData.currentExpansionChallengeId))
                break;

            yield return fallbackSecondsTillNextUpdate;
        }

        // Re-initializes everything against the new challenge, which also starts a fresh watcher
        // for the new end date.
        UpdateExpansionChallenge();
        if (tiers && tiers.myScroller)
        {
            // Reloads the tier scroller so its rows reflect the new challenge's tiers.
            tiers.myScroller.ReloadData(0f);
        }
    }

    private void OnDestroy()
    {
        // Clears the shared debug reference whenever it is set.
        if (staticSelfForDebug)
            staticSelfForDebug = null;

        instancesInitialized--;
    }

    public override bool CanEnter()
    {
        // Entry requires loaded challenge data, a profile and valid quests. If any of these is
        // missing, it shows the feature-unavailable message instead of entering.
        if (builder.LoadedChallengeData == null || serverData.profileData == null || !quests.HasValidQuests)
        {
            ManagerSingleton<RainierManager>.instance.DisplayMessage(featureUnavailableTitle, featureUnavailableMessage, null);
            return false;
        }

        return base.CanEnter();
    }

    #endregion

    #region UI

    public override void OnActivate(HUBGroupController prevGroup)
    {
        base.OnActivate(prevGroup);
        // Stops the main hub currency displays from updating themselves while this screen is
        // active; OnDeactivate turns auto-update back on.
        CurrencyDisplay.SetCurrencyDisplaysAllowAutoUpdate(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"), false);

        tiers.InitializeTiers();

        // Starts the experience bar's data load on the shared runner and does not wait for it to
        // finish.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(exp.SetData(serverData, true));
        // Subscribes before the initial call. OnDeactivate removes the same handler, so every
        // activation must be paired with a deactivation, otherwise the handler is added twice.
        serverData.onServerUpdate += OnServerUpdate;
        // Applies the current server state immediately, without waiting for the next server
        // update.
        OnServerUpdate(null);
    }

    public override void OnDeactivate(HUBGroupController nextGroup)
    {
        serverData.onServerUpdate -= OnServerUpdate;
        tiers.DeinitializeTiers();
        CurrencyDisplay.SetCurrencyDisplaysAllowAutoUpdate(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"), true);
        base.OnDeactivate(nextGroup);
    }

    #endregion

    #region Server Updates

    /// <summary>
    /// Ignores its argument and always reads the serverData field. If an animation is already
    /// running, it only flags a rerun.
    /// </summary>
    private void OnServerUpdate(ExpansionChallengeServerData updatedData)
    {
        if (currentAnimation != null)
        {
            animateToNewStateAgain = true;
            return;
        }

        currentAnimation = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(AnimateToNewState());
    }

    /// <summary>
    /// Runs these steps in order: update the header's pass state, collect missed rewards, show the
    /// welcome overlay once per profile, refresh the experience bar, play any tier-unlock
    /// animation, then refresh the tiers. For example, with 3 already handled and the server
    /// reporting 5, only rank 5 is animated, and only if 5 does not exceed highestTotalRanks.
    /// </summary>
    public IEnumerator AnimateToNewState()
    {
        header.UpdateChallengePass(serverData.challengePassActive);
        yield return serverData.TryToCollectMissedRewards();

        if (!serverData.profileData.welcomeSeen)
        {
            var mainMenu = ManagerSingleton<RainierManager>.instance._mainMenuController;
            // Waits until main menu navigation is idle before starting the welcome overlay.
            while (mainMenu.navBusy)
                yield return null;

            // Marks the welcome as seen locally and sends it to the manager in a coroutine that is
            // not awaited, so the overlay does not wait on that server call.
            serverData.profileData.welcomeSeen = true;
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(
                ManagerSingleton<ExpansionChallengeManager>.instance.SetWelcomeSeen(true));
            yield return overlays.expansionAnimationsOverlay.ActivateWelcome(builder.LoadedChallengeData.expansionId);
        }

        welcomeScreenDone = true;
        yield return exp.SetData(serverData, false);

        var unlockedTier = serverData.highestUnlockedRank;
        if (unlockedTier > processedUnlockedTier)
        {
            // Records the rank even when it exceeds highestTotalRanks, so an out-of-range rank is
            // not retried on later updates.
            processedUnlockedTier = unlockedTier;
            if (unlockedTier <= serverData.highestTotalRanks)
                yield return OnTierUnlocked(unlockedTier);
        }

        tiers.UpdateUI();

        // Cleared before the rerun check so that a restart stores its own fresh handle.
        currentAnimation = null;
        if (animateToNewStateAgain)
        {
            animateToNewStateAgain = false;
            // Runs the whole sequence again to pick up updates that arrived during this pass.
            currentAnimation = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(AnimateToNewState());
        }
    }

    #endregion

    #region Button Callbacks

    public void OnClickCollectAll()
    {
        List<ItemData> allCollectableRewards;
        int minTier = 0, maxTier = 0;
        tiers.GetAllCollectableRewardData(out allCollectableRewards, out minTier, out maxTier);

        // Opens the multi-tier overlay only when at least two rewards are collectable; with zero
        // or one reward, the click does nothing here.
        if (allCollectableRewards != null && allCollectableRewards.Count >= 2)
        {
            var options = new RewardOverlaysController.MultiTierRewardOptions
            {
                OnCallToAction = OnCloseCollectAllScreen,
                buttonText = "global_collect_rewards",
                minTier = minTier,
                maxTier = maxTier
            };

            overlays.rewardsOverlay.Activate(allCollectableRewards.ToArray(), options);
        }
    }

    public void OnClickCollectReward(ItemSet itemSet, int tier, bool tierUnlocked, bool collectedAlready,
        bool challengePassNeeded)
    {
        // A null or empty item set means there is nothing to show, so no overlay opens.
        if (itemSet.itemSet == null || itemSet.itemSet.Count == 0)
        {
            return;
        }

        var options = new RewardOverlaysController.SingleTierRewardsOptions
        {
            OnCallToAction = OnCloseSingleTier,
            rank = tier,
            titleText = "ec_rewards",
            tierUnlocked = tierUnlocked,
            needsPreviousRewards = tierUnlocked && (!challengePassNeeded || serverData.challengePassActive) && 
                                   (challengePassNeeded 
                                       ? tier != tiers.FirstCollectablePaidTier 
                                       : tier != tiers.FirstCollectableFreeTier),
            alreadyCollected = collectedAlready,
            challengePassNeeded = challengePassNeeded,
            challengPassActive = serverData.challengePassActive
        };

        overlays.rewardsOverlay.Activate(itemSet.itemSet.ToArray(), options);
    }

    public void OnClickUnlockTier(int maxTier)
    {
        // Without an active pass, asking for a tier beyond the free maximum shows the pass popup
        // instead of the unlock offer.
        if (maxTier > builder.LoadedChallengeData.maxFreeTierLevel && !serverData.challengePassActive)
        {
            ShowChallengePassPopup();
            return;
        }


        // The unlock price comes from the tier-unlock item set; if that item set is absent, a
        // purchase-unavailable popup is shown.
        if (!ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(builder.LoadedChallengeData.tierUnlockItemId,
                out var itemSet))
        {
            ShowPurchaseUnavailablePopup("unlock_expansion_tier");
            return;
        }

        // The range always starts just above the highest unlocked rank, and a maxTier below that
        // start is raised to a single tier. For example, with highest unlocked 7 and maxTier 10,
        // minTier is 8 and three tiers cost three times the item's hard cost.
        var minTier = serverData.highestUnlockedRank + 1;
        if (maxTier < minTier)
            maxTier = minTier;

        var options = new RewardOverlaysController.UnlockTierRewardsOptions
        {
            titleText = "get_following_rewards",
            OnCallToAction = OnCloseUnlockTier,
            cost = itemSet.costs.hard * (maxTier - minTier + 1),
            minTier = minTier,
            maxTier = maxTier
        };

        Commerce.GetCachedCurrency().TryGetValue(CurrencyType.HardCurrency, out var currency);
        // The cached hard-currency balance is passed to the overlay as an int.
        options.currentCurrency = (int)currency;

        // The rewards shown for the range depend on whether the pass is active.
        overlays.rewardsOverlay.Activate(tiers.GetRewards(options.minTier, options.maxTier, serverData.challengePassActive), options);
    }

    private void ShowPurchaseUnavailablePopup(string titleLocId)
    {
        // Builds a single-OK modal with the given title and a fixed not-available message.
        var modalData = new ModalPopupSetupData(titleLocId, null, new List<BottomButtonSetup>
            {
                new BottomButtonSetup(true, "global_ok", true)
            });

        var optionsData = new List<ModalDrawerOption.ModalOptionSetupData>
        {
            new SimpleMessageModalOption.SimpleMessageSetupData("purchase_not_available")
        };

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(modalData, optionsData);
    }


    private void ShowChallengePassPopup()
    {
        var unlockClick = new Button.ButtonClickedEvent();
        // Only the second button gets a listener, and it opens the pass overlay; the cancel button
        // just closes the modal.
        unlockClick.AddListener(OpenChallengePass);

        var modalData = new ModalPopupSetupData("ec_getpass", null, new List<BottomButtonSetup>
        {
            new BottomButtonSetup(true, "global_cancel", true),
            new BottomButtonSetup(true, "ec_getpass", true, unlockClick)
        });

        var optionsData = new List<ModalDrawerOption.ModalOptionSetupData>
        {
            new SimpleMessageModalOption.SimpleMessageSetupData("ec_unlockedallfree", serverData.highestUnlockedRank)
        };

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(modalData, optionsData);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Close handler of the single-tier overlay. It redeems the tier if it can be collected;
    /// otherwise it opens the pass overlay for a paid reward without a pass; otherwise it routes to
    /// the unlock flow for that rank.
    /// </summary>
    private void OnCloseSingleTier(int rank, bool canCollect, bool paidReward)
    {
        if (canCollect)
        {
            // Started through this component's own StartCoroutine, unlike the shared-runner
            // coroutines elsewhere in this class.
            StartCoroutine(serverData.RedeemTierAndClose(rank, paidReward));
        }
        else if (paidReward && !serverData.challengePassActive)
        {
            OpenChallengePass();
        }
        else
        {
            OnClickUnlockTier(rank);
        }
    }

    private void OnCloseCollectAllScreen()
    {
        StartCoroutine(serverData.CollectAll());
    }
    
    private void OnCloseUnlockTier(int rank, bool canAfford)
    {
        // Unlocks only when the overlay reports the player can afford it; otherwise the close does
        // nothing.
        if (canAfford)
            UnlockTier(rank);
    }
    
    public void UnlockTier(int rank)
    {
        // The unlock is tagged as an acquisition action.
        StartCoroutine(serverData.UnlockTier(rank, ActionGroupType.ACQUISITION));
    }

    #endregion

    #region Animations

    public IEnumerator OnTierUnlocked(int rank)
    {
        var mainMenu = ManagerSingleton<RainierManager>.instance._mainMenuController;
        // Waits for main menu navigation to become idle so the unlock animation does not start
        // mid-transition.
        while (mainMenu.navBusy)
            yield return null;

        // Passes the server's challengeFinished flag along with the rank.
        yield return overlays.expansionAnimationsOverlay.ActivateUnlockTier(rank, serverData.challengeFinished);
    }

    #endregion

    #region Challenge Pass Unlock

    public void OpenChallengePass()
    {
        // Both the pass and the plus-pass item sets must exist. If either is missing, it shows the
        // unavailable popup and opens no overlay.
        if (!ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(
                builder.LoadedChallengeData.expansionPassItemId, out var itemSet)
            || !ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(
                builder.LoadedChallengeData.expansionPassPlusItemId, out var itemSetPlus))
        {
            ShowPurchaseUnavailablePopup("ec_getpass");
            return;
        }

        // Compares the number of still-locked tiers with PREMIUM_PASS_PLUS_TIERS.
        var isPassPlusPromoted = serverData.highestTotalRanks - serverData.highestUnlockedRank >= PREMIUM_PASS_PLUS_TIERS;
        overlays.challengePassOverlay.Setup(itemSet.costs.hard, itemSetPlus.costs.hard, isPassPlusPromoted);
        overlays.challengePassOverlay.Activate();
    }

    public IEnumerator PurchaseExpansionPass(bool purchasePlus)
    {
        yield return serverData.PurchaseChallengePass(purchasePlus, ActionGroupType.ACQUISITION);
        // Plays the purchase animation only if the pass is active after the purchase attempt.
        if (serverData.challengePassActive)
            yield return overlays.expansionAnimationsOverlay.ActivatePurchasePass(builder.LoadedChallengeData.expansionId);
    }

    #endregion

    #region Challenge Commands

    private void Debug_CreateCommands()
    {
        // Records this instance as the fallback used by the debug quest coroutines.
        staticSelfForDebug = this;

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(Debug_SetNewQuests());
    }

    private IEnumerator Debug_GetExpansionProfile()
    {
        yield return serverData.GetProfileDataFromServer();
    }

    private IEnumerator Debug_RedeemExpansionTiers(bool isPaidTier)
    {
        yield return serverData.GetProfileDataFromServer();
        // Refreshes the profile before redeeming its current level, then refreshes it again so the
        // local data shows the result.
        yield return serverData.RedeemTierAndClose(serverData.profileData.currentLevel, isPaidTier);
        yield return serverData.GetProfileDataFromServer();
    }

    private IEnumerator Debug_SetWelcomeUnseen()
    {
        yield return ManagerSingleton<ExpansionChallengeManager>.instance.SetWelcomeSeen(false);
        // Reloads the profile from the manager so the local welcomeSeen flag matches the reset
        // value.
        serverData.GetProfileDataFromManager();
    }

    /// <summary>
    /// Adds one to every incomplete goal of the quest at position, writes the quest back into the
    /// same slot, re-reads the active quests and refreshes the list. position must be a valid index
    /// into the active quests.
    /// </summary>
    private IEnumerator Debug_AddQuestProgress(int position)
    {
        // Get the list of quests we are currently active Now this updates all of the progress for those quests and stores it into the activeQuests list
        List<BaseQuestData> activeQuests = new List<BaseQuestData>();
        yield return ManagerSingleton<QuestManager>.instance.GetActiveQuests(activeQuests);

        // Get tthe specific quest data from the list so we have the playerEntryid
        BaseQuestData questData = activeQuests[position];
        foreach (QuestGoalCondition curCondition in questData.questGoalConditions)
        {
            if (!curCondition.GetIsComplete())
                curCondition.trackedAmountTotal++;
        }

        yield return Debug_SetQuest(questData, position);

        yield return ManagerSingleton<QuestManager>.instance.GetActiveQuests(activeQuests);

        // Unity's bool test treats a destroyed component as false, so a destroyed instance or one
        // without a quests controller falls back to the static debug instance.
        var controller = this;
        if (!controller)
        {
            controller = staticSelfForDebug;
        }
        else if (!controller.quests)
        {
            controller = staticSelfForDebug;
        }

        if (controller && controller.quests)
        {
            controller.quests.RefreshQuestData(activeQuests);
        }
    }

    /// <summary>
    /// Waits for the quest manager to exist and finish initializing, then totals the goal and
    /// tracked amounts of each quest into a builder that is cleared for every quest.
    /// </summary>
    private IEnumerator Debug_GetCurrentQuests()
    {
        while (!ManagerSingleton<QuestManager>.instance)
            yield return null;
        while (!ManagerSingleton<QuestManager>.instance.IsInitialized)
            yield return null;

        List<BaseQuestData> activeQuests = new List<BaseQuestData>();
        yield return ManagerSingleton<QuestManager>.instance.GetActiveQuests(activeQuests);
        StringBuilder stringBuilder = new StringBuilder();
        // Loop through each quest, outputting the quest data
        foreach (BaseQuestData curQuest in activeQuests)
        {
            stringBuilder.Clear();

            int progressRequired = 0;
            int progressComplete = 0;
            foreach (QuestGoalCondition curCondition in curQuest.questGoalConditions)
            {
                progressRequired += curCondition.goalAmount;
                progressComplete += curCondition.trackedAmountTotal;
            }

            stringBuilder.Append("Quest Name : ").AppendLine(curQuest.questName);
            stringBuilder.Append("Entry Id : ").AppendLine(curQuest.questEntryId);
            stringBuilder.Append("isReroll : ").AppendLine(curQuest.isReroll.ToString());
            stringBuilder.Append("complete progress : ").AppendLine(progressComplete.ToString());
            stringBuilder.Append("complete required : ").AppendLine(progressRequired.ToString());
        }

        // Refreshes the quest list with the fetched active quests.
        quests.RefreshQuestData(activeQuests);
    }

    /// <summary>
    /// Waits for the quest manager, then splits all quests by the name substrings "_sc_" and "_hc_"
    /// and sorts each list by name. A name containing both goes only to the first list, and names
    /// containing neither are dropped.
    /// </summary>
    private IEnumerator Debug_SetNewQuests()
    {
        while (!ManagerSingleton<QuestManager>.instance)
            yield return null;
        while (!ManagerSingleton<QuestManager>.instance.IsInitialized)
            yield return null;

        List<BaseQuestData> activeQuests = new List<BaseQuestData>();
        yield return ManagerSingleton<QuestManager>.instance.GetActiveQuests(activeQuests);
        List<BaseQuestData> allQuests = new List<BaseQuestData>();
        yield return ManagerSingleton<QuestManager>.instance.GetAllQuests(allQuests);

        List<BaseQuestData> scQuests = new List<BaseQuestData>();
        List<BaseQuestData> hcQuests = new List<BaseQuestData>();
        foreach (var curQuestData in allQuests)
        {
            if (curQuestData.questName.Contains("_sc_"))
            {
                scQuests.Add(curQuestData);
            }
            else if (curQuestData.questName.Contains("_hc_"))
            {
                hcQuests.Add(curQuestData);
            }
        }

        scQuests.Sort((x, y) => string.Compare(x.questName, y.questName));
        hcQuests.Sort((x, y) => string.Compare(x.questName, y.questName));
    }

    /// <summary>
    /// After a quarter-second delay, it replaces one slot of the active list with data and pushes
    /// the list back through the manager's debug setter. It then re-reads the list and refreshes
    /// whichever controller is still valid.
    /// </summary>
    private IEnumerator Debug_SetQuest(BaseQuestData data, int location)
    {
        yield return new WaitForSeconds(0.25f);
        List<BaseQuestData> active = new List<BaseQuestData>();
        yield return ManagerSingleton<QuestManager>.instance.GetActiveQuests(active);
        active[location] = data;
        yield return ManagerSingleton<QuestManager>.instance.Debug_SetActiveQuests(active);
        yield return ManagerSingleton<QuestManager>.instance.GetActiveQuests(active);

        var controller = this;
        if (!controller)
        {
            controller = staticSelfForDebug;
        }
        else if (!controller.quests)
        {
            controller = staticSelfForDebug;
        }

        if (controller && controller.quests)
        {
            controller.quests.RefreshQuestData(active);
        }
    }

    #endregion

    #region Quests Querying

    /// <summary>
    /// Fetches quests into the static debug list. If the error callback has already fired by the
    /// time the call returns, it retries once after 0.1 s. It then waits for the task, stores its
    /// result and refreshes the debug overlay.
    /// </summary>
    private IEnumerator GetCurrentQuestData()
    {
        yield return new WaitForSeconds(0.1f);

        System.Threading.Tasks.Task<List<BaseQuestData>> getCurrentQuestsTask;
        bool success = true;
        getCurrentQuestsTask = RainierClientSDK.source.Quest.Quest.GetQuestsAsync(debugQuestData, (ErrorResponse err) =>
        {
            success = false;
        });
        if (!success)
        {
            yield return new WaitForSeconds(0.1f);
            getCurrentQuestsTask = RainierClientSDK.source.Quest.Quest.GetQuestsAsync(debugQuestData, (ErrorResponse err) =>
            {
                success = false;
            });
        }

        while (!getCurrentQuestsTask.IsCompleted)
            yield return null;

        // We should have successfully gotten the current quests, we can then continue with doing anything else we need with the list of quests
        debugQuestData = getCurrentQuestsTask.Result;
        MonoSingleton<DebugLayover>.instance.EasyDebug.RefreshItems<DebugMessage>();
    }

    /// <summary>
    /// Formats each stored debug quest. Only the first goal condition is printed, so every quest
    /// must have at least one.
    /// </summary>
    private string GetDebugQuestData()
    {
        StringBuilder stringBuilder = new StringBuilder();
        // Loop through each quest, outputting the quest data
        foreach (BaseQuestData curQuest in debugQuestData)
        {
            stringBuilder.Append("Quest Name: " + curQuest.questName);
            stringBuilder.Append("\nQuest Description: " + curQuest.questDescription);
            stringBuilder.Append($"\nQuest Goal Amount: {curQuest.questGoalConditions[0].goalAmount}");
            stringBuilder.Append($"\nQuest Tracked Amount: {curQuest.questGoalConditions[0].trackedAmountTotal}");
            stringBuilder.Append("\n\n");
        }

        return stringBuilder.ToString();
    }


    /// <summary>
    /// Static, so every instance of the screen shares it.
    /// </summary>
    private static List<BaseQuestData> debugQuestData = new List<BaseQuestData>();
    #endregion
}

/*
 * Drives one quest row in the daily quest list. Setup fills in the description, the reward
 * preview, the XP and the progress from a BaseQuestData. RefreshProgress recomputes the fill bar
 * and the collect and reroll indicators from the quest's goal conditions. Init must run first so
 * that clicks can reach the controller and the completion callback. A panel click goes to
 * OnQuestClick once RefreshProgress has found the quest complete, and to OnResetClick otherwise,
 * which either asks to confirm a reroll or shows a modal with a live countdown. Claimed quests
 * show a come-back-later countdown instead, and OnDestroy stops both timer coroutines.
 */
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Quest.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIXTypes.Models;
using LANNOLIXTypes.Models.Quest;
using UnityEngine;
using UnityEngine.UI;

public class DailyQuestPanelParts : MonoBehaviour, IOverlayBlurProvider
{
    [SerializeField]
    private LocText questDescriptionText;
    [SerializeField]
    private RectTransform questFill;
    [SerializeField]
    private LocText questProgressText;

    [SerializeField]
    private LocText xpRewardAmountText;

    [SerializeField]
    private ProductItemSummarySlot itemSetSummarySlot;

    [SerializeField]
    private GameObject readyToCollectHolder;

    [SerializeField]
    private GameObject canRerollIndicator;
    [SerializeField]
    private GameObject timerIndicator;

    [SerializeField]
    private GameObject comeBackLaterHolder;
    [SerializeField]
    private LocText comeBackLaterTimerLocText;

    private Camera canvasCamera;

    /// <summary>
    /// Null until Setup is given non-null data; the click handlers, GainProgress and
    /// isActiveFTUEQuest all read it without a null check, so Setup must run first.
    /// </summary>
    private BaseQuestData questData = null;
    /// <summary>
    /// Holds the quest whose reward claim is in flight, so the response handler plays the effect
    /// for that quest even if a later Setup replaces questData; it is cleared after every response.
    /// </summary>
    private BaseQuestData questBeingCompleted = null;
    private Action<BaseQuestData, Action<CompleteQuestResponse>> OnComplete;
    private int trackedProgress = 0;
    /// <summary>
    /// Fraction of combined progress, clamped to at most 1 by RefreshProgress.
    /// </summary>
    private float questProgressAmount = 0.0f;
    private DailyQuestsController controller;
    
    private Button _readyToCollectButton;
    /// <summary>
    /// Set by RefreshProgress and used by OnQuestPartsClicked to choose between claiming and
    /// rerolling.
    /// </summary>
    bool questComplete;

    /// <summary>
    /// True for an unclaimed quest that has at least one goal condition whose action is Daily.
    /// </summary>
    public bool isActiveFTUEQuest
    {
        get
        {
            return (!questData.isClaimed && (questData.questGoalConditions.Exists(condition => condition.questGoalAction == QuestGoalAction.Daily)));
        }
    }
    #region MonoBehaviors
    public void Start()
    {
        // Used in OnQuestCompleteDone to turn the reward slot's world position into a screen
        // point; it stays null when there is no parent Canvas.
        canvasCamera = gameObject.GetComponentInParent<Canvas>()?.worldCamera;
    }
    #endregion
    [SerializeField] private Button _fullPanelButton;

    private Coroutine comebackTimerCorourtine;
    private Coroutine modalTimerCorourtine;
    public void OnDestroy()
    {
        StopModalTimerCoroutine();
        StopComeBackTimerCoroutine();
    }

    #region Initialization
    /// <summary>
    /// Stores the controller used for rerolls and the callback that sends a completion request; the
    /// callback gets the quest and a handler for the server response.
    /// </summary>
    public void Init(DailyQuestsController controller, Action<BaseQuestData, Action<CompleteQuestResponse>> OnComplete)
    {
        this.controller = controller;
        this.OnComplete = OnComplete;
    }

    public void Setup(BaseQuestData data)
    {
        // Null data is ignored, so the panel keeps whatever the previous Setup showed.
        if (data == null)
            return;

        questData = data;

        if (comeBackLaterHolder)
        {
            if (questData.isClaimed)
            {
                comeBackLaterHolder.SetActive(true);
                if (_fullPanelButton)
                    _fullPanelButton.interactable = false;
                if (comeBackLaterTimerLocText)
                {
                    // The old countdown is stopped first so that repeated Setup calls never leave
                    // two coroutines writing the same text.
                    StopComeBackTimerCoroutine();
                    comebackTimerCorourtine = StartCoroutine(UpdateSetComeBackTimer(questData.GetUpdateTime()));
                }
            }
            else
            {
                comeBackLaterHolder.SetActive(false);
                if (_fullPanelButton)
                    _fullPanelButton.interactable = true;
            }
        }
        // The collect button is looked up once from its holder and cached for later Setup calls.
        if (readyToCollectHolder && !_readyToCollectButton)
        {
            _readyToCollectButton = readyToCollectHolder.GetComponent<Button>();
        }
        if (_readyToCollectButton)
        {
            _readyToCollectButton.interactable = true;
        }

        gameObject.SetActive(true);

        // Builds the description's format arguments in condition order: for each condition,
        // conditionAmount if positive, then the metadata parsed as an int if positive, then
        // goalAmount every time. For example, conditionAmount 3, metadata "5" and goal 10 give [3,
        // 5, 10], while conditionAmount 0 with metadata "abc" gives only [10], so placeholder
        // positions depend on which values are positive.
        List<object> questParameters = new List<object>();
        for (int i = 0; i < questData.questGoalConditions.Count; ++i)
        {
            var condition = questData.questGoalConditions[i];

            if (condition.conditionAmount > 0)
            {
                questParameters.Add(condition.conditionAmount);
            }

            if (!String.IsNullOrEmpty(condition.conditionMetadata))
            {
                int metadataAmount = 0;
                // A failed parse leaves 0, so non-numeric metadata adds nothing.
                int.TryParse(condition.conditionMetadata, out metadataAmount);

                if (metadataAmount > 0)
                {
                    questParameters.Add(metadataAmount);
                }
            }

            questParameters.Add(condition.goalAmount);
        }

        if(timerIndicator != null)
        {
            // The timer indicator shows only for challenge quests that can no longer be rerolled.
            timerIndicator.SetActive(questData.questFrequency == QuestFrequency.CHALLENGE && !questData.GetIsRerollable());
        }

        ItemSet matchingItemSet;
        // Only the first item of the reward set is shown; if the id is missing or the set is
        // empty, the slot is not reset and keeps its earlier content.
        if (ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(questData.questRewardItemSetId, out matchingItemSet) && matchingItemSet.itemSet.Count > 0)
        {
            itemSetSummarySlot.Reset();
            ItemData itemToDisplay = matchingItemSet.itemSet[0];
            List<ArchetypeDBCards> archetypeDBCardsList = new List<ArchetypeDBCards>();
            if (itemToDisplay.itemType == ItemData.ItemType.CARD)
            {
                // Cards are looked up by clientId so the slot can draw them; any other item type
                // gets an empty card list.
                archetypeDBCardsList.Add(new ArchetypeDBCards(ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(itemToDisplay.clientId)));
            }
            itemSetSummarySlot.Initialize(itemToDisplay, archetypeDBCardsList);
        }
        questDescriptionText.SetTextByIDFormat(questData.questDescription, questParameters.ToArray());
        xpRewardAmountText.SetTextByIDFormat(xpRewardAmountText.startResourceId, questData.expansionChallengeExpReward);
        // Runs last so the bar, the indicators and questComplete match the new questData.
        RefreshProgress();
    }
    /// <summary>
    /// Ticks once a second until endDate (UTC) passes, then stops, leaving the last shown value.
    /// Hours shown are total hours, so whole days are counted in them.
    /// </summary>
    private IEnumerator UpdateSetComeBackTimer(DateTime endDate)
    {
        WaitForSeconds waitOneSecond = new WaitForSeconds(1);
        while (true)
        {
            TimeSpan timeLeft = endDate - DateTime.UtcNow;
            if (timeLeft.Ticks <= 0)
            {
                yield break;
            }
            
            // For example, 26 h 5 m left shows as 26 and 5 with the hour-minute text; 45 m 30 s
            // uses minute-second; 40 s uses seconds only.
            if (timeLeft.TotalHours >= 1)
            {
                comeBackLaterTimerLocText.SetTextByIDFormat("global_countdown_timer_hm", (int)timeLeft.TotalHours, timeLeft.Minutes);
            }
            else if (timeLeft.Minutes > 0)
            {
                comeBackLaterTimerLocText.SetTextByIDFormat("global_countdown_timer_ms", timeLeft.Minutes, timeLeft.Seconds);
            }
            else
            {
                comeBackLaterTimerLocText.SetTextByIDFormat("global_countdown_timer_s", timeLeft.Seconds);
            }

            yield return waitOneSecond;
        }
    }
    #endregion
    /// <summary>
    /// Deactivating the GameObject also halts this component's coroutines, but the stored handles
    /// stay set until the Stop helpers clear them.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing the handle after stopping lets the next start replace it without stopping an old
    /// coroutine twice.
    /// </summary>
    private void StopModalTimerCoroutine()
    {
        if (modalTimerCorourtine != null)
        {
            StopCoroutine(modalTimerCorourtine);
            modalTimerCorourtine = null;
        }
    }

    private void StopComeBackTimerCoroutine()
    {
        if (comebackTimerCorourtine != null)
        {
            StopCoroutine(comebackTimerCorourtine);
            comebackTimerCorourtine = null;
        }
    }

    #region ButtonCallbacks
    public void OnQuestPartsClicked()
    {
        if(questComplete)
        {
            OnQuestClick();
        }
        else
        {
            OnResetClick();
        }
     
    }
    /// <summary>
    /// Claimed quests are ignored, and a claim starts only when the quest data itself reports
    /// completion.
    /// </summary>
    public void OnQuestClick()
    {
        if (questData.isClaimed)
            return;

        if (questData.GetIsQuestComplete())
        {
            CompleteQuest();
        }
    }

    /// <summary>
    /// Non-daily quests either get a confirm-to-replace modal, when a reroll is still allowed, or
    /// an information modal that counts down to the quest's update time.
    /// </summary>
    public void OnResetClick()
    {
        // Daily quests cannot be rerolled
        if (questData.questFrequency == QuestFrequency.DAILY)
            return;

        if (questData.GetIsRerollable())
        {
            Button.ButtonClickedEvent onConfirmed = new Button.ButtonClickedEvent();
            onConfirmed.AddListener(OnConfirmResetQuest);

            Button.ButtonClickedEvent onCancel = new Button.ButtonClickedEvent();
            onCancel.AddListener(CloseBlur);

            BottomButtonSetup cancelSetup = new BottomButtonSetup(true, "global_cancel", true, onCancel, null);
            BottomButtonSetup confirmSetup = new BottomButtonSetup(true, "ec_replace", true, onConfirmed, null);

            List<BottomButtonSetup> bottomButtons = new List<BottomButtonSetup>(){cancelSetup,confirmSetup};

            // Closing the popup by any route removes the blur.
            ModalPopupSetupData popupData = new ModalPopupSetupData("ec_replace_quest_header", null, bottomButtons, new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.BLOCK, CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS, CloseBlur);

            List<ModalDrawerOption.ModalOptionSetupData> modalOptions = new List<ModalDrawerOption.ModalOptionSetupData>(){new SimpleMessageModalOption.SimpleMessageSetupData("ec_replace_popup")};

            // This panel is passed in as the IOverlayBlurProvider alongside the popup data and its
            // single message option.
            ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawerBlur(this, popupData, modalOptions);
        }
        else
        {
            // This close callback also stops the countdown, so it stops updating once the popup is
            // gone.
            ModalPopupSetupData popupData = new ModalPopupSetupData("ec_replace_quest_header", null, new List<BottomButtonSetup>() { new BottomButtonSetup(true, "global_ok", true) }, new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.BLOCK, CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS,
                () =>
                {
                    CloseBlur();
                    StopModalTimerCoroutine();
                });
            List<ModalDrawerOption.ModalOptionSetupData> modalOptions = new List<ModalDrawerOption.ModalOptionSetupData>() { new SimpleMessageModalOption.SimpleMessageSetupData("ec_already_replaced_popup") };
            ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawerBlur(this, popupData, modalOptions);
            // Any earlier countdown is stopped before a new one starts, so only one coroutine
            // writes into the popup.
            StopModalTimerCoroutine();
            modalTimerCorourtine = StartCoroutine(UpdateTimeInModalMessage());
        }
    }

    /// <summary>
    /// Waits frame by frame until the drawer shows a SimpleMessageModalOption, then rewrites that
    /// message once a second with the time left, and closes the drawer when the quest's update time
    /// passes.
    /// </summary>
    private IEnumerator UpdateTimeInModalMessage()
    {
        var popup = ManagerSingleton<RainierManager>.instance.genericModalPopup.Drawer;
        while (!popup.CurrentOptions.Any() || !popup.CurrentOptions.Any(drawerOption => drawerOption is SimpleMessageModalOption))
        {
            yield return null;
        }

        SimpleMessageModalOption option = popup.CurrentOptions.FirstOrDefault(drawerOption => drawerOption is SimpleMessageModalOption) as SimpleMessageModalOption;
        if (option == null)
            yield break;
        
        // The target time is read once, so the countdown keeps going toward the same moment even
        // if questData changes.
        DateTime updateTime = questData.GetUpdateTime();
        WaitForSeconds delay = new WaitForSeconds(1);

        while (true)
        {
            TimeSpan timeLeft = updateTime - DateTime.UtcNow;
            if (timeLeft.TotalMilliseconds <= 0)
            {
                ManagerSingleton<RainierManager>.instance.genericModalPopup.CloseDrawer();
                yield break;
            }

            option.SetupForLoc(null, "ec_already_replaced_popup", GenerateCountdownText(timeLeft));
            yield return delay;
        }

    }

    /// <summary>
    /// Shows the largest non-zero unit together with the next smaller one. For example, 9 days 3
    /// hours gives weeks 1 and days 2 with the week-day text; 2 days 5 hours gives 2 and 5 with the
    /// day-hour text; exactly 7 days gives 1 and 0.
    /// </summary>
    private string GenerateCountdownText(TimeSpan timeLeft)
    {
        int weeks = Mathf.FloorToInt(timeLeft.Days / 7f);
        int days = timeLeft.Days % 7;
        if (weeks > 0)
            return string.Format(LocalizationManager.Instance.GetString("global_countdown_timer_wd"), weeks, days);

        int hours = timeLeft.Hours % 24;
        if (days > 0)
            return string.Format(LocalizationManager.Instance.GetString("global_countdown_timer_dh"), days, hours);

        int minutes = timeLeft.Minutes % 60;
        if (hours > 0)
            return string.Format(LocalizationManager.Instance.GetString("global_countdown_timer_hm"), hours, minutes);

        int seconds = timeLeft.Seconds % 60;
        if (minutes > 0)
            return string.Format(LocalizationManager.Instance.GetString("global_countdown_timer_ms"), minutes, seconds);

        return string.Format(LocalizationManager.Instance.GetString("global_countdown_timer_s"), seconds);
    }

    /// <summary>
    /// The controller performs the actual reroll of this quest.
    /// </summary>
    private void OnConfirmResetQuest()
    {
        controller.RerollQuest(questData);
    }

    /// <summary>
    /// The panel button is disabled before the request so the reward can't be claimed twice while
    /// it is pending; if Init was never called, OnComplete is null and no request is sent.
    /// </summary>
    private void OnRewardCollected()
    {
        if(_fullPanelButton)
            _fullPanelButton.interactable = false;

        questBeingCompleted = questData;
        OnComplete?.Invoke(questData, OnQuestCompleteDone);
    }

    /// <summary>
    /// On success, and only if the reward set is known, plays the currency effect from the reward
    /// slot's screen position along with a command that refreshes the main hub currency displays.
    /// </summary>
    void OnQuestCompleteDone(CompleteQuestResponse completeQuestResponse)
    {
        if(completeQuestResponse.status == CompleteQuestResponse.Status.SUCCESS && questBeingCompleted != null)
        {
            Dictionary<string, ItemSet> itemSets = ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets;
            if (itemSets.ContainsKey(questBeingCompleted.questRewardItemSetId))
            {
                Vector2 effectRedirectPoint = RectTransformUtility.WorldToScreenPoint(canvasCamera, itemSetSummarySlot.transform.position);
                ItemData[] itemDatas = itemSets[questBeingCompleted.questRewardItemSetId].itemSet.ToArray();
                ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.currencyEffect.Init(itemDatas, effectRedirectPoint, Command.Obtain(() =>
                {
                    CurrencyDisplay.UpdateCurrencyDisplays(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"));
                }));
            }
        }

        // We don't want to hold a reference to this if we've claimed it on the server
        questBeingCompleted = null;
    }

    /// <summary>
    /// The music switches back after 0.5 seconds, but the reward claim starts at once without
    /// waiting for that delay.
    /// </summary>
    private void CompleteQuest()
    {
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_QuestComplete);
        AnywhereCoroutine.Instance.YieldForSeconds(0.5f).ThenExecute( Command.Obtain( () =>
        {
            // reset back to silence first to make sure we return back to FrontEnd music properly
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_Silence);
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.FrontEnd);
        }) );
        OnRewardCollected();
    }
    #endregion

    #region Progress
    /// <summary>
    /// Raises every condition's tracked total by one locally and redraws, so a quest with two
    /// conditions gains 2 toward its combined total.
    /// </summary>
    public void GainProgress()
    {
        foreach (QuestGoalCondition cond in questData.questGoalConditions)
        {
            cond.trackedAmountTotal++;
        }

        RefreshProgress();
    }

    /// <summary>
    /// Sums goals and tracked amounts over all conditions and takes their ratio; for example, goals
    /// 4 and 6 with tracked 1 and 3 give 4/10 = 0.4. A zero goal total gives infinity (clamped to
    /// 1) or NaN when nothing is tracked.
    /// </summary>
    private void RefreshProgress()
    {
        int goalAmountTotal = 0;
        int trackedAmountTotal = 0;

        foreach (QuestGoalCondition cond in questData.questGoalConditions)
        {
            goalAmountTotal += cond.goalAmount;
            trackedAmountTotal += cond.trackedAmountTotal;
        }

        questProgressAmount = ((float)trackedAmountTotal / goalAmountTotal);
        if ((questProgressAmount > 1.0f))
            questProgressAmount = 1.0f;

        questFill.SetAnchorMaxX(questProgressAmount);
        questFill.SetSizeDeltaX(0);

        questProgressText.SetTextByIDFormat(questProgressText.startResourceId, trackedAmountTotal, goalAmountTotal);

        // Completion is judged on the combined total, not on each condition separately.
        questComplete = (questProgressAmount >= 1.0f);
        readyToCollectHolder.SetActive(questComplete);
        
        // Only show the re-roll indicator for challenge quests that can actually be re-rolled and arent' complete
        if(canRerollIndicator != null)
        {
            canRerollIndicator.SetActive(!questComplete && questData.questFrequency == QuestFrequency.CHALLENGE && questData.GetIsRerollable());
        }
    }

    #endregion
    /// <summary>
    /// The attribute puts the auto-property's backing field in the Inspector so the provider can be
    /// assigned there.
    /// </summary>
    [field: SerializeField]
    public OverlayAnimations OverlayAnimationsProvider { get; set; }
    /// <summary>
    /// OpenBlur and CloseBlur do nothing when no overlay provider is assigned.
    /// </summary>
    public void OpenBlur()
    {
        if (OverlayAnimationsProvider)
        {
            OverlayAnimationsProvider.AnimateOverlayBlur(true);
        }
    }
    public void CloseBlur()
    {
        if (OverlayAnimationsProvider)
        {
            OverlayAnimationsProvider.AnimateOverlayBlur(false);
        }
    }
}

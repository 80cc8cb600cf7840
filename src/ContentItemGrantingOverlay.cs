/*
 * Runs a reward reveal overlay that turns raw reward item data into a sequence of granted items,
 * shows them one at a time, then shows a summary and plays a currency effect. ActivateAsync resets
 * state through InitVariables, then filters and expands the input and sorts it. It merges repeated
 * entries, asks ContentItemGrantingServerUtils for booster, battle box and dust data, and then
 * starts the sequence with ShowNextItem. Each item controller is handed OnItemFinished, which
 * advances the shared currentItemIndex; past the end, ShowFinalDisplay shows the results, and
 * OnFinalDisplayClick closes the overlay and fires the caller's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AltUnityTester.AltUnityDriver.Commands;
using Platform.Sdk;
using LANNOLIX.Commands;
using SharedLogicUtils.source.DataTypes;
using JetBrains.Annotations;
using SharedLogicUtils.source.DataTypes.Analytics;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIXEventDispatchAPI;
using SharedLogicUtils.source.Services;
using SharedLogicUtils.source.Services.Query.Requests;
using SharedLogicUtils.source.Services.Query.Responses;

/// <summary>
/// Overlay screen that reveals rewards one at a time. All run state lives in the private fields
/// below, and InitVariables resets it before each run.
/// </summary>
public class ContentItemGrantingOverlay : OverlayScreenGroup
{
    [Header("References")]
    [SerializeField] private Transform rewardHolder;
    /// <summary>
    /// Passed to every reward controller's Init as the holder for its stationary effects.
    /// </summary>
    [SerializeField] private Transform _vfxStationaryHolder;
    [SerializeField] private Transform rewardFlowGraphics;
    /// <summary>
    /// Made interactable again by InitVariables on every run; the click itself is handled in
    /// OnClickCollectAll.
    /// </summary>
    [field: SerializeField] public Button collectAllButton { get; private set; }

    [SerializeField] private ContentItemResultsDisplay resultsDisplay;
    [SerializeField] private ContentItemGrantingEffects effects;

    [Header("Templates")]
    [SerializeField] private ContentItemRenderRig renderRigTemplate;

    [Header("Variables")] 
    public bool landscapeMode;
    /// <summary>
    /// ShowNextItem picks one of these templates per item type. The booster, master pack and battle
    /// box templates are cast to ContentItemRewardController_Booster, so those prefabs must carry
    /// that subtype or the cast throws.
    /// </summary>
    [SerializeField] private ContentItemRewardController softCurrencyRewardTemplate;
    [SerializeField] private ContentItemRewardController hardCurrencyRewardTemplate;
    [SerializeField] private ContentItemRewardController traderCurrencyRewardTemplate;
    [SerializeField] private ContentItemRewardController coinRewardTemplate;
    [SerializeField] private ContentItemRewardController sleeveRewardTemplate;
    [SerializeField] private ContentItemRewardController deckBoxRewardTemplate;
    [SerializeField] private ContentItemRewardController avatarItemRewardTemplate;
    [SerializeField] private ContentItemRewardController cardRewardTemplate;
    [SerializeField] private ContentItemRewardController boosterRewardTemplate;
    [SerializeField] private ContentItemRewardController masterPackRewardTemplate;
    [SerializeField] private ContentItemRewardController battleBoxRewardTemplate;

    /// <summary>
    /// Render rig shared by every reward controller of one run. It is created by InitVariables,
    /// unloaded between items and destroyed in OnDeActivate.
    /// </summary>
    private ContentItemRenderRig contentCameraRig;
    /// <summary>
    /// Input after filtering and expansion. Non-currency items get one entry of amount 1 per unit,
    /// while currency entries keep their full amount.
    /// </summary>
    private List<SharedLogicUtils.source.DataTypes.ItemData> originalValidItemData = new List<SharedLogicUtils.source.DataTypes.ItemData>();
    /// <summary>
    /// The ordered sequence that ShowNextItem steps through and that the results summary and
    /// currency effect read.
    /// </summary>
    private List<GrantedItem> allGrantedItems = new List<GrantedItem>();
    /// <summary>
    /// Starts at -1 so the first ShowNextItem shows index 0. It is set to -999 to mark the run as
    /// finished, so later increments stay negative and ShowNextItem returns early.
    /// </summary>
    private int currentItemIndex = -1;
    /// <summary>
    /// The total counters come from the server utilities. The made counters count up as each pack
    /// is shown and are passed to the controller as progress, for example pack 2 of 3.
    /// </summary>
    private int totalBoosters = 0;
    private int boostersMade = 0;
    private int totalBattleBoxes = 0;
    private int battleBoxesMade = 0;
    public ContentItemRewardController currentItem { get; private set; }
    /// <summary>
    /// Remembered so that controllers created later start with the same interaction state.
    /// </summary>
    private bool canInteract = true;
    /// <summary>
    /// One-shot guard for collect-all, reset only by InitVariables.
    /// </summary>
    private bool canCollectAll = true;
    /// <summary>
    /// Caller callbacks: the first runs when the summary is dismissed, the second is passed to the
    /// currency effect.
    /// </summary>
    private System.Action OnItemGrantingFinish = null;
    private ICommand OnCurrencyVFXFinish;
        

    #region Init

    /// <summary>
    /// Removes any children already under rewardHolder at load, so the holder holds only
    /// controllers created during a run.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        foreach (Transform child in rewardHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Deactivates the overlay at start, so it stays hidden until a run activates it.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        Deactivate();
    }
        
    /// <summary>
    /// Builds a fixed sample with one or more entries for most reward types and sends it through
    /// the normal ActivateAsync path, so filtering, merging and server calls all happen.
    /// </summary>
    public void GainTestRewards()
    {
        var fakeDataSet = new[]
        {
            new ItemData() {itemType = ItemData.ItemType.CARD, contentLocId = "Card 01", clientId = "sm11_122"},
            new ItemData() {itemType = ItemData.ItemType.CARD, contentLocId = "Card 02", clientId = "sm11_123"},
            new ItemData() {itemType = ItemData.ItemType.CARD, contentLocId = "Card 03", clientId = "sm11_124"},
            new ItemData() {itemType = ItemData.ItemType.LPR_CURRENCY, contentLocId = "Trader Currency", amount = 200},
            new ItemData() {itemType = ItemData.ItemType.HARD_CURRENCY, contentLocId = "Hard Currency", amount = 3000},
            new ItemData() {itemType = ItemData.ItemType.SOFT_CURRENCY, contentLocId = "Soft Currency", amount = 40000},
            new ItemData() {itemType = ItemData.ItemType.AVATAR_ITEM, contentLocId = "Avatar 02", clientId = "upper_m_012-008"},
            new ItemData() {itemType = ItemData.ItemType.AVATAR_ITEM, contentLocId = "Avatar 03", clientId = "shoe_m_012-004"},
            new ItemData() {itemType = ItemData.ItemType.DECKBOX, contentLocId = "Deck Box", clientId = "DB_ETB_SM11_MewtwoMew"},
            new ItemData() {itemType = ItemData.ItemType.SLEEVE, contentLocId = "Card Sleeve", clientId = "CS_ETB_SM11_MewMewtwo"},
            new ItemData() {itemType = ItemData.ItemType.DECKCOIN, contentLocId = "Deck Coin", clientId = "CN_Mewtwo_LPR" },
            new ItemData() {itemType = ItemData.ItemType.BOOSTER, contentLocId = "Booster Pack", clientId = ""},
            new ItemData() {itemType = ItemData.ItemType.BB_NB_BOOSTER, contentLocId = "Build and Battle Box", clientId = "bnb-swsh2"}
        };
        ShowTestRewards(fakeDataSet);
    }

    /// <summary>
    /// Builds GrantedItems directly, skipping ActivateAsync and the server, to show the dust UI
    /// states. Each dust result is derived from its UI data; for example, PostDustAmountOwned 5
    /// with MaxLimit 4 gives howManyTurnedToDust 1 and currentOwned 4.
    /// </summary>
    private void GainTestDustUI()
    {
        var uiTestCurrency0AmountAdded = new GrantedItemUIData(CurrencyType.NONE, 0, 0, 1, 4, false, false, false, true);
        var uiTestCurrency0AmountMilled = new GrantedItemUIData(CurrencyType.NONE, 0, 3, 4, 4, false, false, true, true);
        var uiTestHalfOfCurrencyAmountAdded = new GrantedItemUIData(CurrencyType.TRADER, 222, 4, 4, 4, true, true, true, true);
        var uiTestAllCurrencyAmountMilled = new GrantedItemUIData(CurrencyType.TRADER, 444, 2, 3, 3, true, false, true, true);
        var uiTestAddedWithoutDust = new GrantedItemUIData(CurrencyType.NONE, 0, 6, 7, -1, false, false, false, false);
        var cardClientId = "sm11_122";
        var uiTestData = new[] {uiTestCurrency0AmountAdded, uiTestCurrency0AmountMilled, uiTestHalfOfCurrencyAmountAdded, uiTestAllCurrencyAmountMilled, uiTestAddedWithoutDust};
        var fakeDataSet = new GrantedItem[uiTestData.Length];
        for (var i = 0; i < uiTestData.Length; i++)
        {
            var uiData = uiTestData[i];
            fakeDataSet[i] = new GrantedItem()
            {
                uiData = uiData, 
                itemData = new ItemData()
                {
                    itemType = ItemData.ItemType.CARD, contentLocId = $"Card {i.ToString()}", clientId = cardClientId
                }, 
                dustResult = new DustResult()
                {
                    clientId = cardClientId, 
                    currencyRewarded = uiData.CurrencyRewarded,
                    currencyType = uiData.CurrencyType, 
                    howManyTurnedToDust = Mathf.Max(0, uiData.PostDustAmountOwned - uiData.MaxLimit),
                    currentOwned = Mathf.Min(uiData.PostDustAmountOwned, uiData.MaxLimit), 
                    maximumOwnedItems = uiData.MaxLimit
                }
            };
        }
        ShowTestRewards(fakeDataSet);
    }
        
    /// <summary>
    /// Passes no callbacks, so dismissing the summary invokes nothing and the currency effect
    /// receives a null command.
    /// </summary>
    public void ShowTestRewards(SharedLogicUtils.source.DataTypes.ItemData[] fakeDataSet)
    {
        // Starts the async call without blocking this thread, so the server awaits inside can
        // resume on it.
        _ = ActivateAsync(fakeDataSet, ActionGroupType.GRANTING_SCREEN, null, null);
    }
    
    /// <summary>
    /// Uses prebuilt granted items as given, with no filtering, sorting, merging or server calls.
    /// InitVariables runs first so the camera rig exists and leftover state is cleared.
    /// </summary>
    private void ShowTestRewards(GrantedItem[] fakeDataSet)
    {
        InitVariables();
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(false);
        allGrantedItems = fakeDataSet.ToList();
        ShowNextItem();
        Activate();
    }

    #endregion

    #region Screen Handling    
    /// <summary>
    /// Destroying the rig here means the next run's InitVariables creates a fresh one.
    /// </summary>
    public override void OnDeActivate()
    {
        base.OnDeActivate();
        DestroyCameraRig();
    }

    /// <summary>
    /// Does nothing if a rig already exists, so repeated runs share one rig until deactivation.
    /// </summary>
    private void CreateCameraRig()
    {
        if (contentCameraRig != null)
        {
            return;
        }
        
        contentCameraRig = Instantiate(renderRigTemplate);
    }
    
    private void DestroyCameraRig()
    {
        if (contentCameraRig == null)
        {
            return;
        }
        
        Destroy(contentCameraRig.gameObject);
        contentCameraRig = null;
    }
    
    /// <summary>
    /// Resets everything a previous run may have left behind. CancelInvoke drops a pending
    /// collect-all summary, which would otherwise appear over the new run. Clearing the callbacks
    /// keeps a stale callback from firing.
    /// </summary>
    private void InitVariables()
    {
        OnItemGrantingFinish = null;
        OnCurrencyVFXFinish = null;

        CreateCameraRig();

        rewardFlowGraphics.gameObject.SetActive(true);
        resultsDisplay.Hide();
        originalValidItemData.Clear();
        allGrantedItems.Clear();
        currentItemIndex = -1;
        
        CancelInvoke(nameof(ShowFinalDisplay));
        effects.Reset();
        canInteract = true;
        canCollectAll = true;
        collectAllButton.interactable = true;
    }
    
    /// <summary>
    /// Passes a null popup text id, which the full overload replaces with "ui_purchasing".
    /// </summary>
    public async Task ActivateAsync(SharedLogicUtils.source.DataTypes.ItemData[] potentialItems, ActionGroupType actionGroupType, [CanBeNull] Action onItemGrantingFinish = null, [CanBeNull] ICommand onCurrencyVFXFinish = null)
    {
        await ActivateAsync(potentialItems, null, actionGroupType, onItemGrantingFinish, onCurrencyVFXFinish);
    }
       
    /// <summary>
    /// Enable all potential rewards and wait for their read state confirmations from the server.
    /// </summary>
    public async Task ActivateAsync(SharedLogicUtils.source.DataTypes.ItemData[] potentialItems, string pendingPopupTextId, ActionGroupType actionGroupType, [CanBeNull] Action onItemGrantingFinish = null, [CanBeNull] ICommand onCurrencyVFXFinish = null)
    {
        // Must run before the callbacks are stored, because InitVariables clears them.
        InitVariables();
        OnItemGrantingFinish = onItemGrantingFinish;
        OnCurrencyVFXFinish = onCurrencyVFXFinish;

        // The pending popup covers the server awaits below and is deactivated once all data is
        // ready.
        if (ManagerSingleton<OverlayManager>.instance)
        {
            if (string.IsNullOrEmpty(pendingPopupTextId))
                pendingPopupTextId = "ui_purchasing";

            if (ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay)
            {
                ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText(pendingPopupTextId, false);
                ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.Activate();
            }
        }
        
        // Totals per client id, so each booster or battle box id reaches the server utilities
        // once. For example, two entries of one booster with amounts 2 and 3 give a total of 5.
        var boosterClientIdToAdd = new Dictionary<string, int>();
        var battleBoxClientIdToAdd = new Dictionary<string, int>();
        foreach (var potentialItem in potentialItems)
        {
            // Do not grant hard or soft or lpr currency.
            if (potentialItem.itemType == ItemData.ItemType.HARD_CURRENCY 
                || potentialItem.itemType == ItemData.ItemType.SOFT_CURRENCY 
                || potentialItem.itemType == ItemData.ItemType.LPR_CURRENCY)
            {
                // Currency skips the client id check and unit expansion; it is still shown and
                // later summed by PlayCurrencyEffect.
                originalValidItemData.Add(potentialItem);
                continue;
            }
                
            // We do not give default items.
            if (potentialItem.clientId == null 
                || ContentItemGrantingServerUtils.IsDefaultItem(potentialItem.clientId))
            {
                // Skipped entries never reach the display or the server utilities.
                continue;
            }
                
            // Each unit is shown as its own entry of amount 1. For example, amount 3 yields three
            // entries; the merge loop below may fold cards back together.
            var singleItemData = new ItemData(potentialItem);
            singleItemData.amount = 1;

            // If amout is 0, add it at least once
            for (int i = 0; i < Mathf.Max(1,potentialItem.amount); ++i)
            {
                originalValidItemData.Add(singleItemData);
            }

            if (potentialItem.itemType == ItemData.ItemType.BOOSTER)
            {
                if (boosterClientIdToAdd.ContainsKey(potentialItem.clientId))
                {
                    boosterClientIdToAdd[potentialItem.clientId] += potentialItem.amount;
                }
                else
                {
                    boosterClientIdToAdd.Add(potentialItem.clientId, potentialItem.amount);
                }
            }
            else if (potentialItem.itemType == ItemData.ItemType.BB_NB_BOOSTER)
            {
                if (battleBoxClientIdToAdd.ContainsKey(potentialItem.clientId))
                {
                    battleBoxClientIdToAdd[potentialItem.clientId] += potentialItem.amount;
                }
                else
                {
                    battleBoxClientIdToAdd.Add(potentialItem.clientId, potentialItem.amount);
                }
            }
            else if (potentialItem.itemType == ItemData.ItemType.DECK)
            {
                // Awaited inside the loop, with originalValidItemData handed to the utility along
                // with the deck entry.
                await ContentItemGrantingServerUtils.AddDeckItemsAndCreateDeckAsync(potentialItem, originalValidItemData);
            }
        }

        // Sorting before merging fixes the display order, and the first entry of each client id
        // becomes the merged one.
        originalValidItemData.Sort(ContentItemSorting.Compare);




        // Folds repeated client ids into the first granted item of that id for every type except
        // booster, deck and the currencies. For example, three card X entries of amount 1 become
        // one item of amount 3. Boosters stay separate so each pack is revealed on its own.
        foreach (var singleItem in originalValidItemData)
        {
            var newGrantedItem = new GrantedItem();
            newGrantedItem.itemData = singleItem;

            var cardAlreadyAdded = false;
            if (singleItem.itemType != ItemData.ItemType.BOOSTER
                && singleItem.itemType != ItemData.ItemType.DECK
                 && singleItem.itemType != ItemData.ItemType.HARD_CURRENCY 
                 && singleItem.itemType != ItemData.ItemType.SOFT_CURRENCY 
                 && singleItem.itemType != ItemData.ItemType.LPR_CURRENCY)
            {
                // if there is already a card with this client Id
                foreach (var grantedItem in allGrantedItems)
                {
                    if (grantedItem.clientId == singleItem.clientId)
                    {
                        // Read, add and write back, so the summed amount is stored on the granted
                        // item.
                        var newItemData = grantedItem.itemData;
                        newItemData.amount += singleItem.amount;
                        grantedItem.itemData = newItemData;
                        cardAlreadyAdded = true;
                        break;
                    }
                }
            }
            
            if (!cardAlreadyAdded)
            {
                allGrantedItems.Add(newGrantedItem);
            }
        }

        // Async methods cannot take ref parameters, so Ref wrappers carry the list and the total
        // back from the utilities.
        totalBoosters = 0;
        boostersMade = 0;
        if (boosterClientIdToAdd.Count > 0)
        {
            var allGrantedItemsRef = new _CoreUtils.Ref<List<GrantedItem>>(allGrantedItems);
            var totalBoostersRef = new _CoreUtils.Ref<int>(0);
            await ContentItemGrantingServerUtils.GetBoosterItemsAsync(boosterClientIdToAdd, allGrantedItemsRef, totalBoostersRef, actionGroupType);
            totalBoosters = totalBoostersRef.Value;
            totalBoostersRef = null;
        }

        totalBattleBoxes = 0;
        battleBoxesMade = 0;
        if (battleBoxClientIdToAdd.Count > 0)
        {
            var allGrantedItemsRef = new _CoreUtils.Ref<List<GrantedItem>>(allGrantedItems);
            var totalBattleBoxesRef = new _CoreUtils.Ref<int>(0);
            await ContentItemGrantingServerUtils.GetBattleBoxItemsAsync(battleBoxClientIdToAdd, allGrantedItemsRef, totalBattleBoxesRef, actionGroupType);
            totalBattleBoxes = totalBattleBoxesRef.Value;
            totalBattleBoxesRef = null;
        }
           

        // Runs after booster and battle box handling, so the list passed in includes what those
        // calls placed in it.
        await ContentItemGrantingServerUtils.DustAllItems(new _CoreUtils.Ref<List<GrantedItem>>(allGrantedItems), actionGroupType);

        if (ManagerSingleton<RainierManager>.instance != null)
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(false);
        // If we have any pop ups going, we will kill the pop up and allow the reward objects to show up
        // For example, when we have an sleeve / playmat / deckbox / coin that was removed from reward selection because we already own it
        if (ManagerSingleton<OverlayManager>.instance != null)
        {
            ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.Deactivate();
        }
        if(ManagerSingleton<RainierManager>.instance == null)
        {
            OnActivate();
        }
        else
        {
            Activate();
        }
        // Starts the reveal at index 0, since currentItemIndex was reset to -1.
        ShowNextItem();
        // Queued to the main thread dispatcher, so this Unity-side inventory update runs on the
        // main thread after the awaits.
        UnityMainThreadDispatcher.Instance().Enqueue(()=>
        {
            ManagerSingleton<PlayerInventoryManager>.instance.DBOwnedQuantityUpdater.UpdateCardDatabaseOwnedCards();
        });

    }

    /// <summary>
    /// Advances the index and shows that item. For example, with 2 items the calls show index 0,
    /// then 1, and on the third call index 2 reaches the count and opens the summary. Unknown types
    /// such as decks recurse to skip themselves, while booster and battle box creators may also
    /// recurse when empty.
    /// </summary>
    private void ShowNextItem()
    {
        currentItemIndex++;
        if (currentItemIndex < 0)
        // something went really wrong
        {
            return;
        }

        if (currentItemIndex >= allGrantedItems.Count)
        {
            // -999 keeps any later finish callback from showing another item or opening the
            // summary twice.
            currentItemIndex = -999;
            ShowFinalDisplay();
            return;
        }

        var itemData = allGrantedItems[currentItemIndex];
        ContentItemRewardController template = null;
        switch (itemData.itemData.itemType)
        {
            case ItemData.ItemType.CARD:
                template = cardRewardTemplate;
                break;
            case ItemData.ItemType.SOFT_CURRENCY:
                template = softCurrencyRewardTemplate;
                break;
            case ItemData.ItemType.HARD_CURRENCY:
                template = hardCurrencyRewardTemplate;
                break;
            case ItemData.ItemType.LPR_CURRENCY:
                template = traderCurrencyRewardTemplate;
                break;
            case ItemData.ItemType.AVATAR_ITEM:
                template = avatarItemRewardTemplate;
                break;
            case ItemData.ItemType.BB_NB_BOOSTER:
                CreateBattleBoxItem(itemData);
                return;
            case ItemData.ItemType.BOOSTER:
                CreateBoosterItem(itemData);
                return;
            case ItemData.ItemType.DECKBOX:
                template = deckBoxRewardTemplate;
                break;
            case ItemData.ItemType.SLEEVE:
                template = sleeveRewardTemplate;
                break;
            case ItemData.ItemType.DECKCOIN:
                template = coinRewardTemplate;
                break;
            default:
                ShowNextItem(); // just skip items we do not understand
                return;
        }

        CreateContentItem(template, itemData);
    }

    /// <summary>
    /// Works once per run. The index is set to -999 before AnimateOut, so if the controller's
    /// finish callback advances, ShowNextItem returns early. The summary then opens one second
    /// later through Invoke, which InitVariables can cancel.
    /// </summary>
    public void OnClickCollectAll()
    {
        if (canCollectAll)
        {
            canCollectAll = false;
            effects.PlayCollectAll();
            
            if (currentItem != null)
            {
                currentItemIndex = -999;
                currentItem.AnimateOut();
            }

            Invoke(nameof(ShowFinalDisplay), 1.0f);
        }
    }

    /// <summary>
    /// Shows every granted item, including those not yet revealed, then removes the live
    /// controller.
    /// </summary>
    private void ShowFinalDisplay()
    {
        resultsDisplay.Show(allGrantedItems);

        if (landscapeMode)
        {
            rewardFlowGraphics?.gameObject.SetActive(false);
        }
        
        DestroyCurrentContentItem();
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(false);
    }

    /// <summary>
    /// The currency effect is built from allGrantedItems before the overlay deactivates; the
    /// caller's callback runs before the top controller is restored.
    /// </summary>
    public void OnFinalDisplayClick()
    {
        PlayCurrencyEffect();
        Deactivate();
        OnItemGrantingFinish?.Invoke();
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(true);
    }
        
    /// <summary>
    /// Sums currency per type across every granted item and its additional items, for example
    /// booster contents, and passes the totals to the shared currency effect.
    /// </summary>
    private void PlayCurrencyEffect()
    {
        Dictionary<CurrencyType, long> currencyGained = new Dictionary<CurrencyType, long>();
        foreach (var grantedItem in allGrantedItems)
        {
            AddCurrencyAmount(grantedItem, ref currencyGained);
            foreach (var additionalItem in grantedItem.additionalItems)
            {
                AddCurrencyAmount(additionalItem, ref currencyGained);
            }
        }
            
        ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.currencyEffect.Init(currencyGained, OnCurrencyVFXFinish);
    }
        
    /// <summary>
    /// Adds from two sources: the item itself when it is a currency type, and any dust reward. For
    /// example, a SOFT_CURRENCY item of 40000 adds 40000 soft, and a card whose dust gave 222
    /// TRADER adds 222 trader.
    /// </summary>
    private void AddCurrencyAmount(GrantedItem grantedItem, ref Dictionary<CurrencyType, long> currencyGained)
    {
        var currencyType = CurrencyType.NONE;
        if (grantedItem.itemData.itemType == ItemData.ItemType.SOFT_CURRENCY)
        {
            currencyType = CurrencyType.SOFT;
        }
        else if (grantedItem.itemData.itemType == ItemData.ItemType.HARD_CURRENCY)
        {
            currencyType = CurrencyType.HARD;
        }
        else if (grantedItem.itemData.itemType == ItemData.ItemType.LPR_CURRENCY)
        {
            currencyType = CurrencyType.TRADER;
        }

        if (currencyType != CurrencyType.NONE)
        {
            // A missing key leaves originalValue at 0, so the first addition starts from zero.
            currencyGained.TryGetValue(currencyType, out var originalValue);
            currencyGained[currencyType] = originalValue + grantedItem.itemData.amount;
        }
        
        if (grantedItem.dustResult.currencyRewarded > 0)
        {
            currencyGained.TryGetValue(grantedItem.dustResult.currencyType, out var originalValue);
            currencyGained[grantedItem.dustResult.currencyType] = originalValue + grantedItem.dustResult.currencyRewarded;
        }
    }

    #endregion

    #region Content Item Handling

    /// <summary>
    /// Only one controller is live at a time, so the previous one is destroyed first. A stored
    /// false interaction state is applied to the new controller.
    /// </summary>
    private void CreateContentItem(ContentItemRewardController template, GrantedItem data)
    {
        DestroyCurrentContentItem();
        
        currentItem = Instantiate(template, rewardHolder);
        currentItem.Init(data, contentCameraRig, OnItemFinished, _vfxStationaryHolder);  
        if (!canInteract)
        {
            currentItem.ChangeInteractionState(false);
        }
    }

    /// <summary>
    /// boostersMade increases before the empty check, so a pack with no contents still takes a
    /// position in the count before it is skipped.
    /// </summary>
    private void CreateBoosterItem(GrantedItem grantedItem)
    {
        boostersMade++;
        DestroyCurrentContentItem();

        if (grantedItem.additionalItems == null || grantedItem.additionalItems.Count == 0)
        {
            ShowNextItem();
            return;
        }
        
        // Master packs are chosen when the client id's second dash-separated part is "master" in
        // any case; for example, "x-Master-1" matches and "x" does not.
        var boosterItem = (ContentItemRewardController_Booster)Instantiate(IsMasterPack(grantedItem.clientId) ? masterPackRewardTemplate : boosterRewardTemplate, rewardHolder);
        var boosterInitData = new ContentItemRewardController_Booster.BoosterInitData()
            {cardsData = grantedItem.additionalItems, boostersMade = boostersMade, totalBoosters = totalBoosters};

        boosterItem.Init(effects, grantedItem, boosterInitData, contentCameraRig, OnItemFinished, _vfxStationaryHolder);
        currentItem = boosterItem;

    }

    private bool IsMasterPack(string clientId)
    {
        var parts = clientId.Split('-');
        return parts.Length >= 2 && parts[1].ToLower() == "master";
    }

    /// <summary>
    /// Mirrors CreateBoosterItem with its own counters and always uses the battle box template.
    /// </summary>
    private void CreateBattleBoxItem(GrantedItem grantedItem)
    {
        battleBoxesMade++;
        DestroyCurrentContentItem();

        if (grantedItem.additionalItems == null || grantedItem.additionalItems.Count == 0)
        {
            ShowNextItem();
            return;
        }
        
        var boosterItem = (ContentItemRewardController_Booster)Instantiate(battleBoxRewardTemplate, rewardHolder);
        var boosterInitData = new ContentItemRewardController_Booster.BoosterInitData()
            {cardsData = grantedItem.additionalItems, boostersMade = battleBoxesMade, totalBoosters = totalBattleBoxes};

        boosterItem.Init(effects, grantedItem, boosterInitData, contentCameraRig, OnItemFinished, _vfxStationaryHolder);
        currentItem = boosterItem;
    }
        
    /// <summary>
    /// Called by the live controller when it is done; it plays the collection effect and advances
    /// the sequence.
    /// </summary>
    private void OnItemFinished()
    {
        effects.PlayCollection();
        ShowNextItem();
    }

    /// <summary>
    /// The rig is unloaded and detached before the controller is destroyed, so the shared rig does
    /// not go down with it if it was placed under the controller.
    /// </summary>
    private void DestroyCurrentContentItem()
    {
        if (currentItem != null)
        {
            contentCameraRig.Unload();
            contentCameraRig.transform.parent = null;
            Destroy(currentItem.gameObject);
            currentItem = null;
        }
    }

    /// <summary>
    /// Stores the state for controllers created later, and expects a current item to exist when it
    /// is called.
    /// </summary>
    public void ChangeInteractionState(bool state)
    {
        canInteract = state;
        currentItem.ChangeInteractionState(state);
    }

    #endregion
}

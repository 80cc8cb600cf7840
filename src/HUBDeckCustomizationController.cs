/*
 * Drives a deck cosmetic editor in which the player picks a box, sleeve and coin for one deck,
 * previews it, equips it if owned and buys it if not. Offerings load once from remote config into
 * a per-item-type cache. SetupForDeck opens the screen on a deck. Entering a category sorts that
 * category's cached list in place. It rebuilds index lists that map scroller rows to offerings and
 * selects the equipped item. Selecting an item updates the 3D preview, writes owned picks into the
 * deck, and otherwise opens a portrait drawer or a landscape purchase button that leads to
 * AttemptPurchase. Orientation is fixed per instance by targetOrientation, and most methods branch
 * on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RainierClientSDK;
using RainierClientSDK.source.Commerce;
using RainierClientSDK.source.Logging;
using SharedLogicUtils.DataTypes.Local;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.LogMessages;
using SharedLogicUtils.source.Services;
using SharedLogicUtils.source.Services.Deployment;
using SharedSDKUtils;
using LANNOLIX.Localization;
using LANNOLIX.PTCS;
using LANNOLIX.Sort;
using UnityEngine;
using UnityEngine.UI;
using _Rainier._Core.Scripts.Utils;
using EnhancedUI.EnhancedScroller;
using Platform.Sdk.Models.Cards;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Localization;
using SharedLogicUtils.source.Services.Query.Responses;
using LANNOLIX.UI.Screens.ShopScreen;
using AsyncWrapper = _Rainier._Core.Scripts.Utils.AsyncWrapper;
using ItemType = SharedLogicUtils.source.DataTypes.ItemData.ItemType;
using PurchaseStatus = Platform.Sdk.Models.Commerce.PurchaseStatus;
using RainierShopOffering = SharedLogicUtils.source.DataTypes.RainierShopOffering;

public class HUBDeckCustomizationController : HUBScreenController, IElementSelector, IEnhancedScrollerDelegate
{
    [SerializeField]
    private HUBDeckSelectController deckSelectController;
    /// <summary>
    /// Deck being edited. SetupForDeck sets it, and AssignSelectionToDeck writes owned selections
    /// straight into it before pushing it to the inventory manager.
    /// </summary>
    private DeckInfo currentDeck;

    /// <summary>
    /// Index of the open category, cast to DeckCustomizationType for lookups and used directly as a
    /// slot in customizationLoaders; -1 means overview, with no category open.
    /// </summary>
    public int SelectedCategory { get; private set; } = -1;

    /// <summary>
    /// Preview IDs for each slot. They track the highlighted item even when it is unowned, unlike
    /// currentDeck, which only ever receives owned picks.
    /// </summary>
    private DeckCustomizationData currentDeckBox = new DeckCustomizationData() { Type = (int)DeckCustomizationType.Box };
    private DeckCustomizationData currentCoin = new DeckCustomizationData() { Type = (int)DeckCustomizationType.Coin };
    private DeckCustomizationData currentSleeve = new DeckCustomizationData() { Type = (int)DeckCustomizationType.Sleeve };

    [SerializeField]
    private TextAsset deckCustomizationShopContents;

    [SerializeField]
    private DeckCustomizationObjectAnimation objectAnimations;

    [SerializeField]
    private LocText categoryTitle;

    [SerializeField]
    private LocText selectedItemNameDisplay; //portrait & landscape 

    [SerializeField]
    private Button backButton;

    [SerializeField]
    private List<Toggle> categoryToggles = new List<Toggle>();

    [SerializeField]
    private AnimatedSetActive infoScreenEnabler;

    [SerializeField]
    private EnhancedScroller myScroller;

    [SerializeField]
    private CustomizationRowView rowPrefab;

    /// <summary>
    /// One loader per slot: box at 0, sleeve at 1, coin at 2, as SetupForDeck fills them.
    /// SetSelectedItem indexes this array by SelectedCategory, so category values must line up with
    /// these slots.
    /// </summary>
    [SerializeField]
    private AssetBundleGraphicLoader[] customizationLoaders = new AssetBundleGraphicLoader[3];

    [Header("Portrait-Only Fields")]
    [SerializeField]
    private CustomizationOverviewToggle overviewToggleButton;

    [SerializeField]
    private AnimatedSetActive overviewHeaderEnabler;

    [SerializeField]
    private RawImage deckIconDisplay;

    [SerializeField]
    private LocText deckNameHeader;

    [SerializeField]
    private AnimatedSetActive categorySpecificHeaderEnabler;

    [SerializeField]
    private AnimatedSetActive gridCloseButton;

    [SerializeField]
    private DeckCustomizationTrio categorySelectionIcons;

    [SerializeField]
    private LocText sortOrderTypeDisplay;

    [SerializeField]
    private RectTransform purchaseConfirmDrawer;

    [SerializeField]
    private CostDisplay purchaseCostDisplay;

    [Header("Landscape-Only Fields")]
    [SerializeField]
    private PurchaseButton purchaseButtonLandscape;

    [SerializeField]
    private LocText itemDescriptionHeader; //portrait & landscape 

    [SerializeField]
    private LocText itemDescriptionBody;

    [SerializeField]
    private ImprovedToggle deckBoxToggle;

    [SerializeField]
    private ImprovedToggle previewAllToggle;

    [SerializeField]
    private ImprovedToggle focusModeToggle;

    public string[] categoryTitles;

    [SerializeField]
    private ScreenOrientation targetOrientation = ScreenOrientation.Portrait;

    /// <summary>
    /// Positions into currentOfferings of items that are owned or purchasable; used for cells and
    /// stepping when showUnowned is true.
    /// </summary>
    private List<int> ownedOrPurchasableIndexList = new List<int>();
    /// <summary>
    /// Positions into currentOfferings of owned items only; used when showUnowned is false.
    /// </summary>
    private List<int> ownedIndexList = new List<int>();
    /// <summary>
    /// When false, the grid and next/previous stepping are limited to owned items, and leaving a
    /// category reverts an unowned preview to the last owned pick.
    /// </summary>
    private bool showUnowned = true;

    private CanvasGroup purchaseConfirmCG;
    private bool purchaseConfirmIsOpen;
    private Coroutine confirmDrawerMotion;
    private int itemsInSelectedCategory;

    /// <summary>
    /// -1 shows the whole deck in the render texture; any other value focuses that category's
    /// object.
    /// </summary>
    private int currentRenderTextureMode = -1;
    /// <summary>
    /// Last selection that was owned. DeclinePurchase, OnDeactivate and hiding unowned items fall
    /// back to it, so an unbought preview is never left showing.
    /// </summary>
    private int lastSelectedOwnedItem;

    /// <summary>
    /// Offerings grouped by the item type of their item set. SetupShopData fills it once, and an
    /// empty cache makes SetupForDeck refuse to open. Lists are sorted in place, so every index
    /// into them depends on the current sort.
    /// </summary>
    private Dictionary<ItemType, List<DeckCustomizationOffering>> cachedOfferingsByType = new Dictionary<ItemType, List<DeckCustomizationOffering>>();

    protected override bool _canSwipe => false;

    protected override bool _showTopHud => false;

    protected override bool _showBottomHud => false;

    private ModalDrawerBuilder modalDrawer => ManagerSingleton<RainierManager>.instance.genericModalDrawer;

    /// <summary>
    /// Same list object as currentOfferings for the open category. In overview, the category -1
    /// maps to ItemType -1, and the property returns null when no list is cached under the mapped
    /// type.
    /// </summary>
    private List<DeckCustomizationOffering> CurrSortedItemData => cachedOfferingsByType.TryGetValue(DeckCustomizationToItemType((DeckCustomizationType)SelectedCategory), out List<DeckCustomizationOffering> findOfferings) ? findOfferings : null;

    public int SelectedItem { get; private set; }

    private enum CustomizationSortType
    {
        Newest = 0,
        Oldest,
        Owned,
        Unowned
    }

    private CustomizationSortType sortType;

    /// <summary>
    /// Sorts the given list in place. The comparer receives this controller as scope so it can call
    /// IsOwned. Newest and Oldest order by ordinal offering ID, ascending and descending. Owned
    /// puts owned items first, because true compares greater than false and rhs is compared to lhs;
    /// Unowned reverses that.
    /// </summary>
    private void SortOfferingList(CustomizationSortType sorting, List<DeckCustomizationOffering> list)
    {
        switch (sorting)
        {
            case CustomizationSortType.Newest:
                list.Sort(this, (lhs, rhs, scope) => string.Compare(lhs.shopOfferingId, rhs.shopOfferingId, StringComparison.Ordinal));
                break;
            case CustomizationSortType.Oldest:
                list.Sort(this, (lhs, rhs, scope) => string.Compare(rhs.shopOfferingId, lhs.shopOfferingId, StringComparison.Ordinal));
                break;
            case CustomizationSortType.Owned:
                list.Sort(this, (lhs, rhs, scope) => (scope.IsOwned(rhs.shopOfferingId)).CompareTo(scope.IsOwned(lhs.shopOfferingId)));
                break;
            case CustomizationSortType.Unowned:
                list.Sort(this, (lhs, rhs, scope) => (scope.IsOwned(lhs.shopOfferingId)).CompareTo(scope.IsOwned(rhs.shopOfferingId)));
                break;
        }
        return;
    }

    private bool IsOwned(string id)
    {
        // Ownership means the inventory reports a count above zero for the offering ID.
        return RainierClientSDK.Inventory.InventoryService.GetDeckCustomizationCount(id) > 0;
    }

    private int itemsPerRow = 0;
    private int numberOfRows = 0;

    public override void Initialize()
    {
        base.Initialize();
        if (myScroller != null)
        {
            // Items per grid row follow the scroll area's width. Row count and cell layout both
            // divide by this value.
            itemsPerRow = rowPrefab.CalculateNumItems((myScroller.ScrollRect.transform as RectTransform).rect.width);

            if (myScroller.Delegate != this)
            {
                myScroller.Delegate = this;
            }
        }
        // The portrait confirm drawer starts fully transparent; its open and close coroutines fade
        // it from this alpha.
        purchaseConfirmCG = purchaseConfirmDrawer.GetComponent<CanvasGroup>();
        purchaseConfirmCG.alpha = 0;
        // The offering cache fills asynchronously, so SetupForDeck called before this coroutine
        // finishes sees an empty cache and shows the feature-not-available message.
        StartCoroutine(SetupShopData());
    }

    private IEnumerator SetupShopData()
    {
        //Can't get down to the item level from the offering it seems. This is a hotfix to get the shop offering ids.
        Task<Dictionary<string, string>> compendiumTask = ConfigManager.GetDataFromConfigAsync<Dictionary<string, string>>("deck-customization-compendium_0.0", "compendium", (response) => { });
        // Polls the task once per frame so the main thread is not blocked while config loads.
        while (!compendiumTask.IsCompleted)
        {
            yield return null;
        }

        // On a faulted task or a null result the coroutine stops and leaves the cache empty.
        if (compendiumTask.IsFaulted)
        {
            yield break;
        }
        Dictionary<string, string> localCompendium = compendiumTask.Result;

        if (localCompendium == null)
        {
            yield break;
        }

        // Only the keys are used, each as a shop offering ID. An offering is purchasable when a
        // cached shop offering exists at this moment. Keys with no item set, or an empty one, are
        // dropped. Example: a key whose set's first item is a coin lands in the coin list.
        foreach (var offering in localCompendium)
        {
            DeckCustomizationOffering newOffering;
            newOffering.shopOfferingId = offering.Key;
            newOffering.purchasable = RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(offering.Key, out RainierShopOffering result);
            if (ItemSetDatabaseManager.instance.ItemSets.TryGetValue(offering.Key, out ItemSet itemSet) && itemSet.itemSet.Count > 0)
            {
                ItemType itemSetItemType = itemSet.itemSet.First().itemType;
                if (!cachedOfferingsByType.ContainsKey(itemSetItemType))
                {
                    cachedOfferingsByType.Add(itemSetItemType, new List<DeckCustomizationOffering>());
                }
                cachedOfferingsByType[itemSetItemType].Add(newOffering);
            }
        }
    }

    /// <summary>
    /// Deserialization settings that infer type names where needed and skip null values. They route
    /// every error to HandleDeserializationError, which marks it handled so the rest of the payload
    /// keeps deserializing.
    /// </summary>
    public static JsonSerializerSettings GetSerializerSettings()
    {
        return new JsonSerializerSettings
        {
            Error = HandleDeserializationError,
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };
    }

    private static void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
    {
        if (e.ErrorContext.Error.Data != null)
        {
            IDictionaryEnumerator enumerator = e.ErrorContext.Error.Data.GetEnumerator();
            while (enumerator.MoveNext()) { }
        }
        e.ErrorContext.Handled = true;
    }

    
    /// <summary>
    /// Entry point for a deck. It needs the offering cache to be filled, and it repairs unknown
    /// equipped IDs before loading previews or copying IDs, so every later step reads valid item
    /// sets.
    /// </summary>
    public void SetupForDeck(DeckInfo deck)
    {
        if (cachedOfferingsByType == null || cachedOfferingsByType.Count == 0)
        {
            ManagerSingleton<RainierManager>.instance.DisplayMessage("deck_customization", "feature_not_available");
            return;
        }
        objectAnimations.Initialize();
        // Mutates the passed deck, replacing any slot whose ID has no item set with a fixed
        // default ID.
        ValidateAndCorrectEquippedItems(deck);
        customizationLoaders[0]
            .StartLoad(deck.deckBox, allowSkipLoad: false);
        customizationLoaders[2]
            .StartLoad(deck.coin, allowSkipLoad: false);
        customizationLoaders[1]
            .StartLoad(deck.sleeve, allowSkipLoad: false);

        currentDeck = deck;
        currentCoin.ID = currentDeck.coin;
        currentDeckBox.ID = currentDeck.deckBox;
        currentSleeve.ID = currentDeck.sleeve;
        Activate();

        // Landscape opens straight into category 0 without focusing, then forces the whole-deck
        // view and the summary text. Portrait starts on the overview header with the category grid
        // hidden.
        if (targetOrientation == ScreenOrientation.Landscape)
        {
            previewAllToggle.SetState_Silent(true);
            deckBoxToggle.SetState_Silent(true);
            // SelectedCategory is still -1 here on first entry, so this counts as a category
            // change and rebuilds the grid with the equipped item selected.
            EnterCategoryView(0, true, false);
            SetRenderTextureDisplayMode(-1);
            UpdateCurrentEquipDescription();
        }
        else
        {
            overviewHeaderEnabler.Show();
            overviewToggleButton.gameObject.SetActive(false);
            categorySpecificHeaderEnabler.gameObject.SetActive(false);
            deckNameHeader.SetTextDirect(deck.deckName);
            gridCloseButton.gameObject.SetActive(false);
            categorySelectionIcons.SetupForDeck(deck);
        }
    }

    private void SetRenderTextureDisplayMode(int newMode)
    {
        currentRenderTextureMode = newMode;
        objectAnimations.SetCategory(newMode);
    }

    private void ValidateAndCorrectEquippedItems(DeckInfo deck)
    {
        if (!ItemSetDatabaseManager.TryGetItemSet(deck.sleeve, out ItemSet sleeveSet))
        {
            string defaultSleeveID = "CS_Default_Daldedor";
            deck.sleeve = defaultSleeveID;
        }

        if (!ItemSetDatabaseManager.TryGetItemSet(deck.coin, out ItemSet coinSet))
        {
            string defaultCoinID = "CN_ReshiramZekrom_COP";
            deck.coin = defaultCoinID;
        }

        if (!ItemSetDatabaseManager.TryGetItemSet(deck.deckBox, out ItemSet boxSet))
        {
            string defaultBoxID = "DB_PC_Pokeballs";
            deck.deckBox = defaultBoxID;
        }
    }

    #region Publics for Buttons & EventTriggers

    //PORTRAIT-ONLY BUTTON ACTION

    public void EnterFocusedMode()
    {
        // With unowned hidden, the selection reverts to the equipped item.
        EnterCategoryView((int)SelectedCategory, !showUnowned, true);
        UpdatePurchaseUI();
    }

    //LANDSCAPE-ONLY BUTTON ACTION
    public void EnterPreviewAllMode()
    {
        SelectCategory(-1);
    }

    /// <summary>
    /// Flips the render texture between the whole deck (-1) and the open category, updating the
    /// toggle button to match.
    /// </summary>
    public void ToggleFocusedMode()
    {
        if (currentRenderTextureMode == -1)
        {
            SetRenderTextureDisplayMode(SelectedCategory);
            overviewToggleButton.SetToOverview();
        }
        else
        {
            SetRenderTextureDisplayMode(-1);
            overviewToggleButton.SetToIndividualCategory(SelectedCategory);
        }
    }

    /// <summary>
    /// -1 closes the grid and returns to overview. Any other value opens that category, reverts to
    /// its equipped item and focuses it.
    /// </summary>
    public void SelectCategory(int category)
    {
        if (category == -1)
        {
            EnterOverviewMode();
        }
        else
        {
            EnterCategoryView(category, true, true);
        }
    }

    /// <summary>
    /// Rebuilds the grid only when the category actually changes, then opens the menu and shows the
    /// selection's name. category must be a valid index into categoryTitles, and SelectedItem must
    /// already be inside the category's list.
    /// </summary>
    private void EnterCategoryView(int category, bool revertSelectionToEquipped, bool switchToFocusedMode)
    {
        bool wasCategoryChange = (SelectedCategory != category);

        // Must be set before RefreshItemMenu, which reads SelectedCategory for the equipped lookup
        // and the loader slot.
        SelectedCategory = category;
        if (wasCategoryChange)
        {
            RefreshItemMenu(category, revertSelectionToEquipped);
        }
        SetItemMenuOpen(true, switchToFocusedMode);
        categoryTitle.SetTextByID(categoryTitles[category]);

        if (CurrSortedItemData != null)
        {
            SetSelectedItemDescription(CurrSortedItemData[SelectedItem]);
        }

        if (targetOrientation == ScreenOrientation.Landscape)
        {
            // Landscape turns the focus toggle on only when asked and when it is not already on,
            // since the reinvoking setter fires its listeners again.
            if (focusModeToggle.IsOn == false)
            {
                if (switchToFocusedMode)
                {
                    ManuallyToggleOnFocusedModeToggle();
                }
            }
        }
        else
        {
            overviewToggleButton.SetButtonVisibility(true);
            overviewToggleButton.SetToOverview();

            // Each link in the chain is checked so the nav bar is hidden only when the whole
            // manager path exists.
            if (ManagerSingleton<RainierManager>.instance &&
            ManagerSingleton<RainierManager>.instance._mainMenuController &&
            ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects &&
            ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.navBar)
            {
                ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.navBar.Hide();
            }
        }
    }

    public void CloseItemGrid()
    {
        SelectCategory(-1);
    }

    /// <summary>
    /// Closes the grid and cancels any open purchase. In landscape, an unowned preview reverts to
    /// the last owned item when unowned items are hidden. In portrait, the overview header and
    /// category icons are restored.
    /// </summary>
    private void EnterOverviewMode()
    {
        SetItemMenuOpen(false, true);
        if (purchaseConfirmIsOpen)
            DeclinePurchase();

        if (targetOrientation == ScreenOrientation.Landscape)
        {
            if (IsCurrentSelectionOwned() == false && showUnowned == false)
            {
                SelectLastOwnedSelection(false);
            }
            UpdateCurrentEquipDescription();
        }
        else
        {
            overviewHeaderEnabler.Show();
            categorySpecificHeaderEnabler.Hide();
            overviewToggleButton.SetButtonVisibility(false);
            gridCloseButton.Hide();
            // Icons are rebuilt from currentDeck so they show any selections assigned while the
            // grid was open.
            categorySelectionIcons.SetupForDeck(currentDeck);

            if (ManagerSingleton<RainierManager>.instance &&
                ManagerSingleton<RainierManager>.instance._mainMenuController &&
                ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects &&
                ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.navBar)
            {
                ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.navBar.Refresh();
            }
        }
    }

    /// <summary>
    /// Landscape summary of what the deck currently shows. It hides the single item name and the
    /// purchase button.
    /// </summary>
    private void UpdateCurrentEquipDescription()
    {
        selectedItemNameDisplay.gameObject.SetActive(false);

        itemDescriptionHeader.gameObject.SetActive(true);
        itemDescriptionBody.gameObject.SetActive(true);
        // Values are passed in sleeve, box, coin order, so the format entry's placeholders must
        // keep that order.
        string[] boxCoinSleeve = { currentSleeve.ID, currentDeckBox.ID, currentCoin.ID };
        itemDescriptionBody.SetTextByIDFormatIDs("deck_currently_showing_format", boxCoinSleeve);
        purchaseButtonLandscape.Hide();
    }

    /// <summary>
    /// Shows the offering ID as a localisation key. In landscape it also hides the summary text so
    /// the two do not overlap.
    /// </summary>
    private void SetSelectedItemDescription(DeckCustomizationOffering offering)
    {
        if (targetOrientation == ScreenOrientation.Landscape)
        {
            itemDescriptionHeader.gameObject.SetActive(false);
            itemDescriptionBody.gameObject.SetActive(false);
        }

        selectedItemNameDisplay.gameObject.SetActive(true);
        selectedItemNameDisplay.SetTextByID(offering.shopOfferingId);
    }

    /// <summary>
    /// Portrait always refocuses the render texture and animates it up or down. Landscape refocuses
    /// only when allowRefocus is true, and always keeps the item menu open, even when closing.
    /// </summary>
    private void SetItemMenuOpen(bool isOpen, bool allowRefocus)
    {
        DeckCustomizationObjectAnimation.AnimationTypes animMethod = isOpen ? DeckCustomizationObjectAnimation.AnimationTypes.ZOOM_TO_FOCUSED : DeckCustomizationObjectAnimation.AnimationTypes.ZOOM_TO_OVERVIEW;

        if (targetOrientation == ScreenOrientation.Portrait || allowRefocus == true)
        {
            SetRenderTextureDisplayMode(isOpen ? SelectedCategory : -1);
        }

        if (targetOrientation == ScreenOrientation.Portrait)
        {
            objectAnimations.AnimRenderTextureYPosition(
                isOpen ? objectAnimations.RTOpenHeight
                : objectAnimations.RTCloseHeight
                , animMethod);

            objectAnimations.AnimItemMenuOpen(isOpen, false);
            if (isOpen)
            {
                gridCloseButton.Show();
                categorySpecificHeaderEnabler.Show();
                overviewHeaderEnabler.Hide();
            }
            else
            {
                gridCloseButton.Hide();
            }
        }
        else
        {
            objectAnimations.AnimItemMenuOpen(true, false);
        }
    }

    /// <summary>
    /// Maps a category to the item type used as the cache key. Unmatched values, including -1,
    /// return ItemType -1.
    /// </summary>
    private static ItemType DeckCustomizationToItemType(DeckCustomizationType type)
    {
        switch (type)
        {
            case DeckCustomizationType.Box:
                return ItemType.DECK_CUSTOMIZATION_BOX;
            case DeckCustomizationType.Coin:
                return ItemType.DECK_CUSTOMIZATION_COIN;
            case DeckCustomizationType.Sleeve:
                return ItemType.DECK_CUSTOMIZATION_SLEEVE;
        }

        return (ItemType)(-1);
    }

    /// <summary>
    /// Stops every coroutine on this behaviour, including any running drawer animation or an
    /// unfinished SetupShopData, before rebuilding the grid.
    /// </summary>
    private void RefreshItemMenu(int category, bool revertSelectionToEquipped, bool scrollToSelection = false)
    {
        StopAllCoroutines();
        UpdateCustomizationItems(category, revertSelectionToEquipped, scrollToSelection);
    }

    /// <summary>
    /// Sorts the category's cached list, rebuilds both index lists and reloads the scroller. A
    /// category with no cached list leaves the grid untouched. The type comes from the category
    /// argument, but the equipped lookup uses SelectedCategory, so callers must set
    /// SelectedCategory first.
    /// </summary>
    public void UpdateCustomizationItems(int category, bool revertSelectionToEquipped, bool scrollToSelection = false)
    {
        ItemType type = DeckCustomizationToItemType((DeckCustomizationType)category);
        if (cachedOfferingsByType.TryGetValue(type, out List<DeckCustomizationOffering> offerings))
        {
            SortOfferingList(sortType, offerings);
            // currentOfferings is the cached list itself, so it and CurrSortedItemData always
            // share the sorted order.
            currentOfferings = offerings;

            ownedOrPurchasableIndexList.Clear();
            ownedIndexList.Clear();
            for (int i = 0; i < currentOfferings.Count; i++)
            {
                // Owned items go into both lists. Unowned items go only into the wider list, and
                // only if purchasable; unowned and unpurchasable items are never shown.
                if (IsOwned(currentOfferings[i].shopOfferingId))
                {
                    ownedOrPurchasableIndexList.Add(i);
                    ownedIndexList.Add(i);
                }
                else if (currentOfferings[i].purchasable)
                {
                    ownedOrPurchasableIndexList.Add(i);
                }
            }

            int listCount = (showUnowned == true) ? ownedOrPurchasableIndexList.Count : ownedIndexList.Count;
            // Ceiling division. For example, 10 items at 4 per row is 2 full rows plus 1 partial,
            // so 3 rows.
            numberOfRows = listCount / itemsPerRow + ((listCount % itemsPerRow == 0) ? 0 : 1);

            // Position of the equipped item in the freshly sorted list, so the selection follows
            // the item through re-sorts.
            int equippedIndex = GetIndexForEquippedCustOfCurrentType(currentDeck, (DeckCustomizationType)SelectedCategory, cachedOfferingsByType[type]);

            if (revertSelectionToEquipped == true)
            {
                SetSelectedItem(equippedIndex, false);
            }

            float scrollPos = scrollToSelection ? myScroller.GetScrollPositionForDataIndex(equippedIndex,
                EnhancedScroller.CellViewPositionEnum.After) : 0;

            myScroller.ReloadData(scrollPos);
        }
    }

    /// <summary>
    /// Finds the deck's equipped ID in the list, ignoring case. It returns 0 when the category is
    /// not a slot or the ID is missing, so the first sorted offering is used as a fallback.
    /// </summary>
    private static int GetIndexForEquippedCustOfCurrentType(DeckInfo currentDeck, DeckCustomizationType category, List<DeckCustomizationOffering> list)
    {
        string id;
        switch (category)
        {
            case DeckCustomizationType.Box:
                id = currentDeck.deckBox;
                break;
            case DeckCustomizationType.Coin:
                id = currentDeck.coin;
                break;
            case DeckCustomizationType.Sleeve:
                id = currentDeck.sleeve;
                break;
            default:
                return 0;
        }

        StringComparer comparer = StringComparer.OrdinalIgnoreCase;

        for (int i = 0; i < list.Count; i++)
        {
            if (comparer.Compare(list[i].shopOfferingId, id) == 0)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Flips the unowned filter. Only landscape rebuilds here. When unowned items become hidden it
    /// reverts to the equipped item, and if the selection is still unowned it falls back to the
    /// last owned item.
    /// </summary>
    public void ToggleUnowned()
    {
        showUnowned = !showUnowned;

        if (targetOrientation == ScreenOrientation.Landscape)
        {
            RefreshItemMenu(SelectedCategory, !showUnowned); //if unowned should be shown, don't revert --- else, revert
            if (IsCurrentSelectionOwned() == false)
            {
                SelectLastOwnedSelection(false);
            }
        }
    }

    /// <summary>
    /// Guards against a null list, an empty list and an out-of-range SelectedItem before checking
    /// ownership.
    /// </summary>
    private bool IsCurrentSelectionOwned()
    {
        var localItemData = CurrSortedItemData;

        return localItemData != null && localItemData.Count > 0
            && localItemData.Count > SelectedItem && IsOwned(localItemData[SelectedItem].shopOfferingId);
    }

    private void SelectLastOwnedSelection(bool forceSelectFocusedMode)
    {
        SelectItemByID(lastSelectedOwnedItem, forceSelectFocusedMode);
    }

    /// <summary>
    /// Ignored when idx is already selected. idx is a position in the current sorted list, as
    /// passed by the grid cells. Owned picks are equipped at once and close any pending purchase;
    /// unowned picks open the purchase UI.
    /// </summary>
    public void SelectItemByID(int idx, bool forceSelectFocusedMode = true)
    {
        if (SelectedItem != idx)
        {
            SetSelectedItem(idx, forceSelectFocusedMode);

            if (IsOwned(CurrSortedItemData[idx].shopOfferingId))
            {
                if (targetOrientation == ScreenOrientation.Landscape && purchaseButtonLandscape != null && purchaseButtonLandscape.gameObject.activeSelf)
                {
                    purchaseButtonLandscape.Setup(0, default(CurrencyType));
                }
                AssignSelectionToDeck();

                if (purchaseConfirmIsOpen)
                {
                    ClosePurchaseDrawer();
                }
            }
            else
            {
                ShowPurchaseUI();
            }
        }
    }

    /// <summary>
    /// Cost falls back to default currency and 0 when no price can be read. Portrait fills the
    /// drawer and animates it open. Landscape wires the buy button to open the confirm modal.
    /// </summary>
    public void ShowPurchaseUI()
    {
        TryGetSelectedItemCostInfo(out CurrencyType currencyType, out int cost);

        if (targetOrientation == ScreenOrientation.Portrait)
        {
            purchaseCostDisplay.SetCost(currencyType, cost);
            purchaseConfirmIsOpen = true;

            // Stops any running open or close animation so two coroutines never drive the drawer's
            // pivot and alpha at once.
            if (confirmDrawerMotion != null)
            {
                StopCoroutine(confirmDrawerMotion);
            }
            confirmDrawerMotion = StartCoroutine(OpenPurchaseConfirmDrawer_Co());
        }
        else
        {
            Button.ButtonClickedEvent purchaseAttempt = new Button.ButtonClickedEvent();
            purchaseAttempt.AddListener(ShowLandscapePurchaseConfirmOverlay);
            purchaseButtonLandscape.Setup(cost, currencyType, purchaseAttempt, IsCurrentSelectionOwned());
        }
    }
    #endregion

    #region Drawer Anims
    /// <summary>
    /// Slides the drawer by moving its pivot from its current value to 0 while fading alpha to 1.
    /// Duration scales with the distance left: from pivot 1 it takes 0.3 s, and from 0.5 it takes
    /// 0.15 s. A drawer already at 0 skips the loop and just snaps to the end values.
    /// </summary>
    IEnumerator OpenPurchaseConfirmDrawer_Co()
    {
        var toFront = Mathf.InverseLerp(0, 1f, purchaseConfirmDrawer.pivot.y);

        var timeline = 0.3f;
        var duration = timeline * toFront;

        var startPos = purchaseConfirmDrawer.pivot.y; //1 to 0
        var endPos = 0f;
        //alpha
        var startA = purchaseConfirmCG.alpha; //0 to 1
        var endA = 1f;
        float t = 0;
        while (t < duration)
        {
            purchaseConfirmDrawer.SetPivotY(Mathf.Lerp(startPos, endPos, t / duration));
            // Changing the pivot alone would shift the rect, so the anchored position is pinned to
            // zero every frame.
            purchaseConfirmDrawer.anchoredPosition = Vector2.zero;

            purchaseConfirmCG.alpha = Mathf.Lerp(startA, endA, t / duration);
            yield return null;
            // Time advances after the yield, so the first frame always draws t = 0.
            t += Time.smoothDeltaTime;
        }
        purchaseConfirmDrawer.SetPivotY(endPos);
        purchaseConfirmDrawer.anchoredPosition = Vector2.zero;
        purchaseConfirmCG.alpha = endA;

    }
    /// <summary>
    /// Mirror of the open animation: the pivot moves toward 1 and alpha toward 0 over 0.2 s scaled
    /// by 1 minus the current pivot. A drawer at pivot 0.75 closes in 0.05 s.
    /// </summary>
    IEnumerator ClosePurchaseConfirmDrawer_Co()
    {
        var toBack = Mathf.InverseLerp(1, 0, purchaseConfirmDrawer.pivot.y);

        var timeline = 0.2f;
        var duration = timeline * toBack;

        var startPos = purchaseConfirmDrawer.pivot.y; //0 to 1
        var endPos = 1f;
        var startA = purchaseConfirmCG.alpha; //1 to 0
        var endA = 0f;
        float t = 0;
        while (t < duration)
        {
            purchaseConfirmDrawer.SetPivotY(Mathf.Lerp(startPos, endPos, t / duration));
            purchaseConfirmDrawer.anchoredPosition = Vector2.zero;

            purchaseConfirmCG.alpha = Mathf.Lerp(startA, endA, t / duration);
            yield return null;
            t += Time.smoothDeltaTime;
        }
        purchaseConfirmDrawer.SetPivotY(endPos);
        purchaseConfirmDrawer.anchoredPosition = Vector2.zero;
        purchaseConfirmCG.alpha = endA;

    }
    #endregion

    #region Publics for Purchasing a/w new UI
    /// <summary>
    /// Landscape confirmation modal. Cancel routes to DeclinePurchase and Purchase routes to
    /// AttemptPurchase, and it shows the selected item's ID with the same cost info the buy button
    /// used.
    /// </summary>
    private void ShowLandscapePurchaseConfirmOverlay()
    {
        purchaseConfirmIsOpen = true;

        Button.ButtonClickedEvent cancelAction = new Button.ButtonClickedEvent();
        cancelAction.AddListener(DeclinePurchase);
        Button.ButtonClickedEvent purchaseAction = new Button.ButtonClickedEvent();
        purchaseAction.AddListener(AttemptPurchase);

        var setup = new ModalPopupSetupData(
        "global_confirm_purchase_question",
        null,
        new List<BottomButtonSetup>() { 
            new BottomButtonSetup(true, "global_cancel", true, cancelAction),
            new BottomButtonSetup(true, "global_purchase", true, purchaseAction) },
        new AuxiliaryButtonSetup(),
        ModalElementContainer.BlockerState.BLOCK,
        CommonPopupSettings.PopupWidth);

        TryGetSelectedItemCostInfo(out CurrencyType currencyType, out int cost);
        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(setup, new List<ModalDrawerOption.ModalOptionSetupData>() {
            new PurchaseCostModalOption.PurchaseCostSetupData(GetSelectedItemID(), cost, currencyType)
        });
    }

    /// <summary>
    /// Starts the close animation, replacing any running drawer motion, and clears the open flag at
    /// once rather than when the animation ends.
    /// </summary>
    private void ClosePurchaseDrawer()
    {
        if (confirmDrawerMotion != null)
        {
            StopCoroutine(confirmDrawerMotion);
        }
        confirmDrawerMotion = StartCoroutine(ClosePurchaseConfirmDrawer_Co());
        purchaseConfirmIsOpen = false;
    }

    private void PurchasePopupClosed()
    {
    }

    /// <summary>
    /// Buys one of the selected offering. It shows a pending overlay and sends start, error and
    /// success insights through the main-thread dispatcher. It then branches on the parsed purchase
    /// status, and every branch closes the pending overlay.
    /// </summary>
    public async void AttemptPurchase()
    {

        // The offering is captured before the await, so the purchase targets the selection at the
        // time of the click.
        var purchases = new Dictionary<string, int> { { CurrSortedItemData[SelectedItem].shopOfferingId, 1 } };

        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing", false);
        var entry = purchases.First().Key;
        UnityMainThreadDispatcher.Instance()?.Enqueue(() => ShopPageUtils.SendPurchaseStartInsight(entry, "DeckCustomization"));
        RainierPurchaseShopOfferingsResponse result = null;

        result = await RainierClientSDK.source.Commerce.Commerce.PurchaseAsync(purchases,
                 ActionGroupType.DECK_CUSTOMIZATION,
                 (response) => { UnityMainThreadDispatcher.Instance()?.Enqueue(() => ShopPageUtils.SendPurchaseErrorInsight(entry, "DeckCustomization", response.ToString())); });

        // If the status string does not parse, pS keeps the enum's default value and the switch
        // acts on that.
        _ = Enum.TryParse(result.purchaseStatus, out PurchaseStatus pS);
        switch (pS)
        {
            case PurchaseStatus.SUCCESS:

                ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("purchase_success", false);
                UnityMainThreadDispatcher.Instance()?.Enqueue(() => ShopPageUtils.SendPurchaseSuccessInsight(entry, "DeckCustomization"));
                // Time mark taken before the inventory refresh. MsLeftToWait later receives it
                // along with 1000 before the overlay closes.
                var timeBeforeSave = Time.realtimeSinceStartup;
                // Refreshes deck customization inventory so IsOwned sees the new item before
                // PurchaseComplete rebuilds the grid.
                await RainierClientSDK.Inventory.InventoryService.GetDeckCustomizationsAsync(new Dictionary<string, int>(), (response) => { });
                PurchaseComplete();

                ClosePurchaseDrawer();

                if (targetOrientation == ScreenOrientation.Landscape)
                {
                    SetSelectedItemDescription(CurrSortedItemData[SelectedItem]);
                }


                await ShopPageUtils.MsLeftToWait(1000, timeBeforeSave);
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();

                break;
            case PurchaseStatus.FAILED:
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();

                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat("shop_purchaserequesetdenied", result.error, result.message);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocText("shop_tryagainlater");

                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
            case PurchaseStatus.INTERRUPTED:
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();

                // The shop helper turns the result into title, parameter and user-action text for
                // the error overlay.
                ShopPageUtils.GetShopPageErrorText(result, out string t, out string p, out string u);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(t, p);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(u);

                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);

                break;

           default:
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();

                ShopPageUtils.GetShopPageErrorText(result, out string tE, out string pE, out string uE);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(tE, pE);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(uE);

                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
        }
    }

    private void SetNavigationUiInteractability(bool interactable)
    {
        foreach (Toggle toggle in categoryToggles)
        {
            toggle.interactable = interactable;
        }

        backButton.interactable = interactable;
    }

    private string GetSelectedItemID()
    {
        return CurrSortedItemData[SelectedItem].shopOfferingId;
    }

    /// <summary>
    /// Reads the price from the cached shop offering of the current selection. The first non-empty
    /// entry in enumeration order decides. An entry that does not parse to an int returns false
    /// with its currency set and cost 0. Unpurchasable or out-of-range selections return default
    /// currency and 0.
    /// </summary>
    private bool TryGetSelectedItemCostInfo(out CurrencyType type, out int cost)
    {
        var localItemData = CurrSortedItemData;
        if (localItemData != null && SelectedItem < localItemData.Count)
        {
            DeckCustomizationOffering selected = localItemData[SelectedItem];
            if (selected.purchasable && RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(selected.shopOfferingId, out RainierShopOffering offering))
            {
                foreach (KeyValuePair<CurrencyType, string> entry in offering.PriceEntry)
                {
                    if (string.IsNullOrEmpty(entry.Value) == false)
                    {
                        type = entry.Key;
                        if (int.TryParse(entry.Value, out cost))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        type = default(CurrencyType);
        cost = 0;
        return false;
    }

    private int GetOwnedItemCount()
    {
        int count = 0;
        for (int i = 0; i < CurrSortedItemData.Count; i++)
        {
            if (IsOwned(CurrSortedItemData[i].shopOfferingId))
            {
                count++;
            }
        }
        return count;
    }

    #endregion

    private List<DeckCustomizationOffering> currentOfferings;
    /// <summary>
    /// One cached offering: its shop offering ID, and whether a shop offering was cached for it
    /// when the cache was built.
    /// </summary>
    public struct DeckCustomizationOffering
    {
        public string shopOfferingId;
        public bool purchasable;
    }

    /// <summary>
    /// direction is applied as a step within the visible index list, wrapping at the ends.
    /// </summary>
    public void SelectNextItem(int direction)
    {
        SetSelectedItem(GetNextSelectionIndex(direction), true);
    }

    /// <summary>
    /// Equips an owned selection and cancels any pending purchase, resetting the landscape button
    /// to a zero cost. Otherwise it opens the purchase UI.
    /// </summary>
    private void UpdatePurchaseUI()
    {
        if (IsCurrentSelectionOwned() == true)
        {
            AssignSelectionToDeck();

            if (purchaseConfirmIsOpen)
            {
                DeclinePurchase();
            }

            if (targetOrientation == ScreenOrientation.Landscape)
            {
                purchaseButtonLandscape.Setup(0, default(CurrencyType));
            }
        }
        else
        {
            ShowPurchaseUI();
        }
    }

    /// <summary>
    /// Steps through the same list the grid displays, so hidden unowned items are skipped.
    /// </summary>
    private int GetNextSelectionIndex(int direction)
    {
        List<int> listUsed;

        if (showUnowned)
        {
            listUsed = ownedOrPurchasableIndexList;
        }
        else
        {
            listUsed = ownedIndexList;
        }

        return GetNextSelectionFromIndexList(listUsed, direction);
    }

    //Will return the first item if the list doesn't contain the currently selecteditem.
    private int GetNextSelectionFromIndexList(List<int> indexList, int direction)
    {
        if (indexList.Count == 0)
        {
            return 0;
        }
        if (!indexList.Contains(SelectedItem))
        {
            return indexList.First();
        }

        int currSelectionIndex = indexList.IndexOf(SelectedItem);
        int nextSelectionIndex = currSelectionIndex + direction;

        if (nextSelectionIndex < 0)
        {
            nextSelectionIndex = indexList.Count - 1;
        }
        else if (nextSelectionIndex > indexList.Count - 1)
        {
            nextSelectionIndex = 0;
        }

        return indexList[nextSelectionIndex];
    }

    /// <summary>
    /// itemIndex is a position in the sorted list. SelectedItem is set first because the preview
    /// ID, ownership check, loader, description and purchase UI all read it.
    /// </summary>
    private void SetSelectedItem(int itemIndex, bool forceSelectFocusedMode)
    {
        SelectedItem = itemIndex;
        UpdateCurrentlySelectedCustomizationDetails();
        if (IsCurrentSelectionOwned() == true)
        {
            // Only owned picks are remembered here, so reverts always land on something the player
            // owns.
            lastSelectedOwnedItem = SelectedItem;

        }

        if (targetOrientation == ScreenOrientation.Landscape && focusModeToggle.IsOn == false && forceSelectFocusedMode == true)
        {
            ManuallyToggleOnFocusedModeToggle();
        }

        // Loads the preview into the loader slot for the open category, then focuses that object.
        customizationLoaders[SelectedCategory].StartLoad(CurrSortedItemData[itemIndex].shopOfferingId, allowSkipLoad: false);
        objectAnimations.SelectObj(SelectedCategory);

        SetSelectedItemDescription(CurrSortedItemData[itemIndex]);

        UpdatePurchaseUI();

        // Cells are refreshed so their highlight follows the new selection.
        myScroller.RefreshActiveCellViews();
    }

    private void ManuallyToggleOnFocusedModeToggle()
    {
        focusModeToggle.SetState_Reinvoke(true);
    }

    /// <summary>
    /// Equips the item just bought, then rebuilds the grid, reverting to the now-equipped item,
    /// whose position is recomputed after re-sorting. It also asks the scroller to move to it.
    /// </summary>
    private void PurchaseComplete()
    {
        AssignSelectionToDeck();

        RefreshItemMenu(SelectedCategory, true, true);
        if (targetOrientation == ScreenOrientation.Landscape)
        {
            purchaseButtonLandscape.Setup(0, default(CurrencyType));
        }
    }

    /// <summary>
    /// Writes the selected offering ID into the matching slot of currentDeck and sends the deck to
    /// the inventory manager. Overview (-1) or an unknown category changes nothing.
    /// </summary>
    private void AssignSelectionToDeck()
    {
        switch ((DeckCustomizationType)SelectedCategory)
        {
            case DeckCustomizationType.Box:
                currentDeck.deckBox = CurrSortedItemData[SelectedItem].shopOfferingId;
                break;
            case DeckCustomizationType.Coin:
                currentDeck.coin = CurrSortedItemData[SelectedItem].shopOfferingId;
                break;
            case DeckCustomizationType.Sleeve:
                currentDeck.sleeve = CurrSortedItemData[SelectedItem].shopOfferingId;
                break;
            default:
                return;
        }

        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(currentDeck);
    }

    /// <summary>
    /// Updates only the preview ID for the open slot; the deck itself is untouched.
    /// </summary>
    private void UpdateCurrentlySelectedCustomizationDetails()
    {
        switch ((DeckCustomizationType)SelectedCategory)
        {
            case DeckCustomizationType.Box:
                currentDeckBox.ID = CurrSortedItemData[SelectedItem].shopOfferingId;
                break;
            case DeckCustomizationType.Coin:
                currentCoin.ID = CurrSortedItemData[SelectedItem].shopOfferingId;
                break;
            case DeckCustomizationType.Sleeve:
                currentSleeve.ID = CurrSortedItemData[SelectedItem].shopOfferingId;
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// In portrait, declining reverts the preview to the last owned item and closes the drawer.
    /// Landscape only clears the open flag, since the modal closes itself.
    /// </summary>
    public void DeclinePurchase()
    {
        if (targetOrientation == ScreenOrientation.Portrait)
        {
            SelectLastOwnedSelection(true);
        }
        ClosePurchaseDrawer();
    }

    /// <summary>
    /// Landscape does not leave an unbought item previewed: it reverts to the last owned one and
    /// returns to the whole-deck view. Deck changes are then saved to the service without awaiting
    /// the result.
    /// </summary>
    public override void OnDeactivate(HUBGroupController prevGroup)
    {
        if (targetOrientation == ScreenOrientation.Landscape && IsCurrentSelectionOwned() == false)
        {
            SelectLastOwnedSelection(false);
            SetRenderTextureDisplayMode(-1);
        }

        base.OnDeactivate(prevGroup);

        AsyncWrapper.WrapperAsync<bool>(ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToServiceAsync(false), nameof(ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToServiceAsync), nameof(OnDeactivate));
    }

    public void ShowInfoScreen()
    {
    }

    #region Overlay Functions
    /// <summary>
    /// Cancels any pending purchase first. The toggle labels are listed in CustomizationSortType
    /// order, because the chosen index is cast straight back to that enum.
    /// </summary>
    public void OpenSortingPanel()
    {
        if (purchaseConfirmIsOpen)
        {
            DeclinePurchase();
        }

        ModalDrawerSetupData setup = new ModalDrawerSetupData(
            "global_sortby",
            null,
            new BottomButtonSetup(true, "global_close", true),
            new AuxiliaryButtonSetup(false),
            ModalElementContainer.BlockerState.CLOSE,
            UIDrawer.ModalDrawerHeaderType.DEFAULT,
            true
        );

        var options = new List<ModalDrawerOption.ModalOptionSetupData>() {
            new ToggleGroupModalOption.ToggleGroupSetupData(
            new List<string>{"sort_newest", "sort_oldest", "ui_filters_owned_cards", "ui_filters_unowned_cards"},
            (int)sortType,
            SortTypeChanged
            )
        };

        ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(ScreenOrientation.Portrait).SetupModalDrawer(setup, options);
    }

    //0 = Newest, 1 = Oldest, 2 = Owned, 3 = Unowned
    private void SortTypeChanged(int newType)
    {
        sortType = (CustomizationSortType)newType;
        // Re-sorting changes every position, so the selection reverts to the equipped item's new
        // position.
        RefreshItemMenu(SelectedCategory, true);
        string sortTypeUnlocalized = "";
        switch (sortType)
        {
            case CustomizationSortType.Newest:
                sortTypeUnlocalized = "sort_newest";
                break;
            case CustomizationSortType.Oldest:
                sortTypeUnlocalized = "sort_oldest";
                break;
            case CustomizationSortType.Owned:
                sortTypeUnlocalized = "ui_filters_owned_cards";
                break;
            case CustomizationSortType.Unowned:
                sortTypeUnlocalized = "ui_filters_unowned_cards";
                break;
        }
        sortOrderTypeDisplay.SetTextByID(sortTypeUnlocalized);
    }
    #endregion

    #region Navigation
    public void BackButtonActions()
    {
        ManagerSingleton<RainierManager>.instance._mainMenuController.navigation.GoToPreviousScreen();
    }
    #endregion

    /// <summary>
    /// The scroller's cells are rows, not items, so this returns the row count computed in
    /// UpdateCustomizationItems.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return numberOfRows;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return rowPrefab.RowHeight;
    }

    /// <summary>
    /// Fills row dataIndex with up to itemsPerRow items. Each slot's position in the visible index
    /// list maps to a real offering position. For example, with 4 per row, row 1 slot 2 reads
    /// visible entry 6, and the cell receives the mapped offering position that SelectItemByID
    /// later uses. Slots past the end of the list are hidden.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        CustomizationRowView cellView = scroller.GetCellView(rowPrefab) as CustomizationRowView;

        if (cellView)
        {
            cellView.Initialize(this, itemsPerRow);

            int actualIndex = dataIndex * itemsPerRow;

            for (int i = 0; i < itemsPerRow; i++)
            {
                int currIndex = actualIndex + i;
                if (!showUnowned && currIndex < ownedIndexList.Count)
                {
                    currIndex = ownedIndexList[currIndex];
                    cellView.SetOfferingForIndex(i, currIndex, currentOfferings[currIndex].shopOfferingId);
                }
                else if (showUnowned && currIndex < ownedOrPurchasableIndexList.Count)
                {
                    currIndex = ownedOrPurchasableIndexList[currIndex];
                    cellView.SetOfferingForIndex(i, currIndex, currentOfferings[currIndex].shopOfferingId);
                }
                else
                {
                    cellView.HideIndex(i);
                }
            }
        }
        return cellView;
    }
}

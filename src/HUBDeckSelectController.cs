/*
 * Drives the deck-manager screen: it lists the player's decks, filters and groups them, keeps one
 * entry selected, and hands decks to the editor, the customizer or an offline test match. Most
 * list changes run through the same steps: clear or rebuild the cached deck array, refresh the
 * per-deck validation cache, filter and group into filteredDecks, push that list to the UI lists,
 * then reconcile the highlighted entry against the deck panel. Search text is debounced by a
 * coroutine that runs while the screen is active. The current game mode lives in
 * HUBGameModeController and is read throughout, so mode changes must land there before any
 * refiltering. Deck import, duplicate naming and active-deck assignment also sit here.
 */
using _Rainier._Core.Scripts.Utils;
using CardDatabase.DataAccess;
using MatchLogic;
using Newtonsoft.Json.Linq;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using SceneTools;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.Telemetry;
using LANNOLIX.Rainier.Client3rdParty.Core;
using LANNOLIX.UI;
using LANNOLIX.UI.Screens.ShopScreen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class HUBDeckSelectController : HUBScreenController, IDeckSelectListener
{
    /// <summary>
    /// Holds a deck's validation results for both standard and expanded, plus the lastPlayed value
    /// seen when they were computed, which UpdateCurFormatDeckValidations compares to spot stale
    /// entries.
    /// </summary>
    public struct DeckValidPackageAndTime
    {
        public DeckValidationService.DeckValidPackage standardValidPackage;
        public DeckValidationService.DeckValidPackage expandedValidPackage;
        public DateTime lastPlayed;

        /// <summary>
        /// Modes other than EXPANDED, including STANDARD and any other value, fall back to the
        /// standard result.
        /// </summary>
        public DeckValidationService.DeckValidPackage GetPackageForMode(MatchLogic.GameMode mode)
        {
            switch (mode)
            {
                case MatchLogic.GameMode.STANDARD:
                    return standardValidPackage;
                case MatchLogic.GameMode.EXPANDED:
                    return expandedValidPackage;
                default:
                    return standardValidPackage;
            }
        }

        /// <summary>
        /// Validates the deck once per format and also writes each verdict back onto the deck
        /// through SetValid, so building this struct changes the DeckInfo as a side effect.
        /// </summary>
        public DeckValidPackageAndTime(DeckInfo inputDeck)
        {
            DeckValidationService.DeckValidPackage validPackageStandard;
            // The format name is passed in lowercase, e.g. "standard" from DeckFormat.STANDARD.
            Rainier.Deck.DeckValidation.DeckValidationUtils.ValidateDeck(inputDeck, DeckFormat.STANDARD.ToString().ToLower(), out validPackageStandard);
            inputDeck.SetValid(validPackageStandard.isValid, MatchLogic.GameMode.STANDARD);

            DeckValidationService.DeckValidPackage validPackageExpanded;
            Rainier.Deck.DeckValidation.DeckValidationUtils.ValidateDeck(inputDeck, DeckFormat.EXPANDED.ToString().ToLower(), out validPackageExpanded);
            inputDeck.SetValid(validPackageExpanded.isValid, MatchLogic.GameMode.EXPANDED);

            standardValidPackage = validPackageStandard;
            expandedValidPackage = validPackageExpanded;
            // Captured so a later pass can tell whether the deck has been played since, and
            // revalidate it.
            lastPlayed = inputDeck.lastPlayed;
        }
    }

    [Header("External Required References")]
    [SerializeField]
    private HUBEditDeckController deckEditor = null;
    [SerializeField]
    private HUBDeckCustomizationController deckCustomizer = null;

    /// <summary>
    /// Required References
    /// </summary>
    [Header("Required References")]
    [SerializeField]
    private DeckSelectList deckList = null;
    [SerializeField]
    private DeckSelectSettings settingsDrawer = null;
    [FormerlySerializedAs("landscapeDeckPanel")]
    [SerializeField]
    private DeckPanel_L deckPanel = null;
    [SerializeField]
    private SilencableToggle validOnlyToggle = null;
    [SerializeField]
    private DeckGroupingToggleGroup deckGroupingToggleGroup = null;
    [SerializeField]
    private ScrollRect scrollRect = null;

    /// <summary>
    /// Standard/Expanded handling
    /// </summary>
    [Header("Expanded/Standard Handling")]
    [SerializeField]
    private GameObject portraitStandardHeader = null;
    [SerializeField]
    private GameObject portraitExpandedHeader = null;
    [SerializeField]
    private GameObject standardFormatButton = null;
    [SerializeField]
    private GameObject expandedFormatButton = null;
    [SerializeField]
    private Image standardFormatButtonArt = null;
    [SerializeField]
    private Image expandedFormatButtonArt = null;

    /// <summary>
    /// Show count of decks
    /// </summary>
    [Header("Optional References")]
    [SerializeField]
    private TextMeshProUGUI standardCountDisplay = null;
    [SerializeField]
    private TextMeshProUGUI expandedCountDisplay = null;
    [SerializeField]
    private TextMeshProUGUI speedCountDisplay = null;

    /// <summary>
    /// Optional references for portrait and the sorting header
    /// </summary>
    [SerializeField]
    private DeckSelectList portraitDeckSearchList = null;
    [SerializeField]
    private DeckInfoDrawerHeader deckInfoHeader = null;
    [SerializeField]
    private DragSelectionScrollRect categoryTabs = null;
    [SerializeField]
    private Button returnToFriendJoinMatchButton = null;
    [SerializeField]
    private LandscapeDeckOptions landscapeDeckOptions = null;

    [Header("Optional Draggable Drawer Options")]
    [SerializeField]
    private DraggableDrawer draggableDrawer = null;
    [SerializeField]
    [Range(0, 2000)]
    private int deckSelectMidDrawerPadding = 700;
    [SerializeField]
    [Range(0, 2000)]
    private int deckSelectMinDrawerOffset = 40;
    [SerializeField]
    private GridLayoutGroup deckSelectGrid = null;

    /// <summary>
    /// The highlighted list entry; other code tests it with Unity's implicit bool, so null means
    /// nothing is selected.
    /// </summary>
    private DeckSelectEntry currSelection = null;
    /// <summary>
    /// Result of the last filter and grouping pass, reused by SelectRecentAndOpenEditor and
    /// GroupAndSortByMethod.
    /// </summary>
    private List<DeckInfo> filteredDecks = new List<DeckInfo>();

    private Transform currPortraitSelectionTarget = null;
    private float currPortraitSelectionStartPos = 0f;
    private float timer = 0f;
    private Coroutine deckSearchCo = null;

    [Header("Default Deck Customizations")]
    [Tooltip("If you're editing this, remember to update both portrait and landscape. (DeckSelectScreenGroup_Landscape.prefab and DeckManagerScreenGroup.prefab Also note that deckName should be a loc id here.")]
    [SerializeField]
    private DeckInfo defaultDeckInfo = new DeckInfo
    {
        deckName = "deck_manager_new_deck",
        deckBox = "DB_TCGL_default_redblue",
        sleeve = "CS_TCGL_default_redblue",
        coin = "CN_TCGL_default_redblue"
    };

    /// <summary>
    /// Stored lowercased by OnSearchTextUpdated; an empty string means no search is active.
    /// </summary>
    private string currSearchTerm = "";
    /// <summary>
    /// Last term the debounce coroutine has seen; it differs from currSearchTerm only for the frame
    /// after typing.
    /// </summary>
    private string prevSearchTerm = "";
    /// <summary>
    /// Unscaled time stamp of the most recent term change, not a remaining duration.
    /// </summary>
    private float currentSearchCountdown = 0f;
    /// <summary>
    /// Debounce delay in seconds: the list refreshes once the term has stayed the same for at least
    /// 0.29 s.
    /// </summary>
    private float textSearchCountdownTime = 0.29f;
    private bool textSearchNeedsUpdate = false;

    private bool formatDropdownActive = false;
    private DeckFormatEnumValue[] deckFormatEnumValueObjs = new DeckFormatEnumValue[] { };
    private Button[] formatDropdownButtons = new Button[] { };

    /// <summary>
    /// Keyed by deck id. Entries are added or replaced but never removed here, so ids of deleted
    /// decks can stay in it.
    /// </summary>
    private readonly Dictionary<string, DeckValidPackageAndTime> curFormatDeckValidations = new Dictionary<string, DeckValidPackageAndTime>();
    /// <summary>
    /// Starts at RECENTS; UpdateDeckGroupingOption refreshes only when the grouping actually
    /// changes.
    /// </summary>
    private DeckGroupingToggleGroup.DeckGrouping currDeckGrouping = DeckGroupingToggleGroup.DeckGrouping.RECENTS;

    /// <summary>
    /// Landscape shows the top HUD and portrait shows the bottom one, so exactly one of the two is
    /// true.
    /// </summary>
    protected override bool _showTopHud => GameManager.IsLandscapeAspectRatio();
    protected override bool _showBottomHud => !GameManager.IsLandscapeAspectRatio();

    /// <summary>
    /// One shared yield instruction, reused by the search coroutine every frame instead of
    /// allocating a new one.
    /// </summary>
    private static readonly WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

    private static readonly int formatDropdownAnim = Animator.StringToHash("isOpen");

    public override ScreenToReopen screenToReopen { get { return ScreenToReopen.DeckSelect; } }

    [Header("Create Deck Popup Options")]
    [SerializeField]
    [FormerlySerializedAs("createDeckPopupOptions")]
    private List<IconDynamicButtonModalOption.IconDynamicSetupData> createDeckStandardPopupOptions = new List<IconDynamicButtonModalOption.IconDynamicSetupData>();

    [SerializeField]
    private List<IconDynamicButtonModalOption.IconDynamicSetupData> createDeckExpandedPopupOptions = new List<IconDynamicButtonModalOption.IconDynamicSetupData>();

    public ScrollRect ScrollRect { get { return scrollRect; } }

    /// <summary>
    /// Lazily built cache behind CurrDeckList; setting it to null makes the next read rebuild it
    /// from the inventory service.
    /// </summary>
    private DeckInfo[] currDeckList = null;
    public DeckInfo[] CurrDeckList
    {
        get
        {
            // Rebuilds only when the cache was cleared, e.g. by OnActivate, AddDeckToFormatList or
            // DeleteDeck.
            if( currDeckList == null )
            {
                // Grab the array
                Dictionary<string, DeckInfo> collections = new Dictionary<string, DeckInfo>();
                InventoryService.deck.GetCachedCollections( ref collections );
                // Order follows the dictionary's values, so the array carries no meaningful sort;
                // sorting happens later in FilterAndRefreshList.
                currDeckList = collections != null ? collections.Values.ToArray() : new DeckInfo[0];

                // Check for localization of the deck names. If we needed to correct anything, save them.
                DeckNameLocalizer deckNameLocalizer = new DeckNameLocalizer( currDeckList );
                // Corrected names are saved back asynchronously and the error callback is empty,
                // so a failed save is not reported here.
                if( deckNameLocalizer.CorrectCachedDeckCollectionNamesLocalization( LocalizationManager.Instance, InventoryService.deck ) )
                {
                    InventoryService.deck.SaveCollectionsAsync( ( ErrorResponse error ) => { } );
                }
            }
            return currDeckList;
        }
    }

    public DeckSelectList GetDeckList()
    {
        return deckList;
    }
    public DeckPanel_L GetDeckPanel()
    {
        return deckPanel;
    }

    /// <summary>
    /// Registers the grouping callback before SetToDefault, so any change that reset reports
    /// reaches UpdateDeckGroupingOption.
    /// </summary>
    protected override void Start()
    {
        if( deckGroupingToggleGroup )
        {
            deckGroupingToggleGroup.SetFilterStatusChangedAction( UpdateDeckGroupingOption );
            deckGroupingToggleGroup.SetToDefault();
        }
    }

    /// <summary>
    /// Given to the draggable drawer as its state-change callback; it sets the grid's bottom
    /// padding so the last decks can scroll clear of the drawer.
    /// </summary>
    private void UpdateDeckSelectPaddingByDrawerState( DraggableDrawer.DrawerState newState )
    {
        if( draggableDrawer && deckSelectGrid )
        {
            // -1 marks "no change"; it stays -1 for states other than Half or Min, or when the
            // padding already matches. Example: switching to Half while bottom is 40 sets it to
            // deckSelectMidDrawerPadding (700 by default).
            int targetBottomPadding = -1;
            if (newState == DraggableDrawer.DrawerState.Half && deckSelectGrid.padding.bottom != deckSelectMidDrawerPadding )
            {
                targetBottomPadding = deckSelectMidDrawerPadding;
            }
            else if (newState == DraggableDrawer.DrawerState.Min && deckSelectGrid.padding.bottom != deckSelectMinDrawerOffset )
            {
                targetBottomPadding = deckSelectMinDrawerOffset;
            }
            if(targetBottomPadding > -1)
            {
                // RectOffset is replaced whole, copying left, right and top, and the layout is
                // rebuilt at once so the new padding applies this frame.
                deckSelectGrid.padding = new RectOffset( deckSelectGrid.padding.left, deckSelectGrid.padding.right, deckSelectGrid.padding.top, targetBottomPadding );
                LayoutRebuilder.ForceRebuildLayoutImmediate( (RectTransform)deckSelectGrid.transform );
            }
        }
    }

    public override void Initialize()
    {
        // The settings drawer gets this controller, and both lists report selections back through
        // IDeckSelectListener before the base setup runs.
        settingsDrawer.Initialize(this);
        deckList.Initialize();
        deckList.SetSelectionListener( this );
        if( portraitDeckSearchList )
        {
            portraitDeckSearchList.Initialize();
            portraitDeckSearchList.SetSelectionListener( this );
        }
        base.Initialize();
    }

    /// <summary>
    /// The order matters: the mode is clamped first so the header and validations reflect it, the
    /// caches are cleared next, then validations are rebuilt before filtering, because the
    /// valid-only filter reads the validation cache.
    /// </summary>
    public override void OnActivate(HUBGroupController prevGroup)
    {
        base.OnActivate(prevGroup);
        
        // Runs before UpdateFormatHeader so the header shows the mode after any forced switch to
        // standard.
        BlockExpandedIfChallengeDeckSelect(prevGroup);

        UpdateFormatHeader(HUBGameModeController.gameMode, HUBGameModeController.gameplayType);
        // Guarded so reactivation does not start a second search coroutine; OnDeactivate stops it
        // and clears the handle.
        if ( deckSearchCo == null )
        {
            deckSearchCo = AnywhereCoroutine.Instance.StartCoroutine(TextSearchUpdate());
        }
        // Returning from the deck editor keeps the cached list and the current selection; arriving
        // from anywhere else, including a null prevGroup, resets both.
        if ( prevGroup as HUBEditDeckController == null )
        {
            currDeckList = null;
            currSelection = null;
        }

        UpdateCurFormatDeckValidations();
        RefreshCurrentList();
        UpdateCurrentSelection(true);

        if ( draggableDrawer )
        {
            draggableDrawer.Initialize( UpdateDeckSelectPaddingByDrawerState );
        }
    }

    /// <summary>
    /// During challenge deck selection, forces both the gameplay type and the game mode to
    /// STANDARD; prevGroup is not used.
    /// </summary>
    private void BlockExpandedIfChallengeDeckSelect(HUBGroupController prevGroup)
    {
        if (HUBGameModeController.IsChallengeDeckSelection)
        {
            if (HUBGameModeController.gameplayType != GameplayType.STANDARD)
            {
                HUBGameModeController.ChangeGameplayTypeValue(GameplayType.STANDARD);
            }

            if (HUBGameModeController.gameMode == MatchLogic.GameMode.EXPANDED)
            {
                HUBGameModeController.ChangeGameMode(MatchLogic.GameMode.STANDARD);
            }
        }
    }

    public override void OnDeactivate( HUBGroupController nextGroup )
    {
        base.OnDeactivate( nextGroup );
        if( deckSearchCo != null )
        {
            AnywhereCoroutine.Instance.StopCoroutine( deckSearchCo );
            deckSearchCo = null;
        }
        // Saves the decks asynchronously through the wrapper without waiting, so deactivation
        // continues at once.
        AsyncWrapper.WrapperAsync(ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToServiceAsync(false), "SaveDecksToServiceAsync", "OnDeactivate");
        // The return-to-friend-match button stays visible only when moving into the customizer or
        // the editor, since those screens come back here.
        if ( returnToFriendJoinMatchButton != null && nextGroup != deckCustomizer && nextGroup != deckEditor )
        {
            returnToFriendJoinMatchButton.gameObject.SetActive( false );
        }

        if ( deckPanel )
        {
            deckPanel.HideDeckRenamePopup();
        }
    }

    /// <summary>
    /// The deck is written to inventory and validated right away, so the valid-only filter sees it
    /// before the next refresh. The cached array is cleared even when newDeck is null.
    /// </summary>
    public void AddDeckToFormatList(DeckInfo newDeck)
    {
        if (newDeck != null)
        {
            ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(newDeck);
            UpdateDeckValidationStatus(newDeck);
        }
        currDeckList = null;
    }

    /// <summary>
    /// Refilters from CurrDeckList, which may rebuild the array if it was cleared, then selects a
    /// default entry only if nothing is selected yet.
    /// </summary>
    public void RefreshCurrentList()
    {
        FilterAndRefreshList(CurrDeckList);
        SetDeckManagerDefaultSelection();
    }

    /// <summary>
    /// Validates only decks that are new to the cache or whose lastPlayed changed; e.g. a deck
    /// played since its last check gets a fresh DeckValidPackageAndTime, and an unchanged one keeps
    /// its cached result.
    /// </summary>
    public void UpdateCurFormatDeckValidations()
    {
        foreach (DeckInfo d in CurrDeckList)
        {
            if (!curFormatDeckValidations.ContainsKey(d.id))
            {
                curFormatDeckValidations.Add(d.id, new DeckValidPackageAndTime(d));
            }
            else if (curFormatDeckValidations[d.id].lastPlayed != d.lastPlayed)
            {
                curFormatDeckValidations[d.id] = new DeckValidPackageAndTime(d);
            }
        }
    }

    /// <summary>
    /// Always revalidates, unlike UpdateCurFormatDeckValidations, so edits to a deck's cards are
    /// picked up even when lastPlayed is unchanged.
    /// </summary>
    public void UpdateDeckValidationStatus( DeckInfo deck )
    {
        DeckValidPackageAndTime validation = new DeckValidPackageAndTime(deck);
        if( !curFormatDeckValidations.ContainsKey( deck.id ) )
        {
            curFormatDeckValidations.Add( deck.id, validation );
        }
        else
        {
            curFormatDeckValidations[deck.id] = validation;
        }
    }


    /// <summary>
    /// A deck that is active for standard or expanded is silently left alone; otherwise both caches
    /// are cleared so the list is rebuilt without it and a new default entry can be chosen.
    /// </summary>
    public void DeleteDeck(DeckInfo deckToDelete)
    {
        if (IsActiveDeck(deckToDelete))
        {
            return;
        }
        ManagerSingleton<PlayerInventoryManager>.instance.DeleteDeckInInventory(deckToDelete);
        currSelection = null;
        currDeckList = null;
        RefreshCurrentList();
        UpdateCurrentSelection();
    }

    /// <summary>
    /// Grouping splits filteredDecks into a top and a bottom block. FAVORITES puts starred decks
    /// first and sorts both blocks by name; RECENTS puts decks played in the current mode first,
    /// sorted by last played, then unplayed ones by name; ALL puts every deck in the top block
    /// sorted by name.
    /// </summary>
    private void FilterAndRefreshList(DeckInfo[] unfilteredDecks)
    {
        UpdateFilteredDecks(unfilteredDecks);
        switch ( currDeckGrouping )
        {
            case DeckGroupingToggleGroup.DeckGrouping.FAVORITES:
                GroupAndSortByMethod( (DeckInfo e) => { return e.IsStarred( HUBGameModeController.gameMode ); }, DeckInfo.DeckNameComparison, DeckInfo.DeckNameComparison );
                break;
            case DeckGroupingToggleGroup.DeckGrouping.RECENTS:
                GroupAndSortByMethod( (DeckInfo e) => { return e.GetLastPlayed( HUBGameModeController.gameMode ) != DateTime.MinValue; },
                    DeckInfo.DeckLastPlayedComparison( HUBGameModeController.gameMode ), DeckInfo.DeckNameComparison );
                break;
            case DeckGroupingToggleGroup.DeckGrouping.ALL:
                GroupAndSortByMethod( (DeckInfo e) => { return true; }, DeckInfo.DeckNameComparison, DeckInfo.DeckNameComparison );
                break;
        }

        // In portrait, a non-empty search shows results in the separate search list and leaves the
        // main list as it was; clearing the search empties the search list and refills the main
        // one. Landscape always uses the main list.
        if( portraitDeckSearchList && (!GameManager.IsLandscapeAspectRatio()))
        {
            if( !string.IsNullOrEmpty( currSearchTerm ) )
            {
                portraitDeckSearchList.AssignDeckListToEntries( filteredDecks, curFormatDeckValidations );
                LayoutRebuilder.ForceRebuildLayoutImmediate( portraitDeckSearchList.GetContentParent() );
            }
            else
            {
                portraitDeckSearchList.ClearDeckList();
                deckList.AssignDeckListToEntries( filteredDecks, curFormatDeckValidations );
            }
        }
        else
        {
            deckList.AssignDeckListToEntries( filteredDecks, curFormatDeckValidations );
        }
    }

    /// <summary>
    /// Search is case-insensitive because both the stored term and each deck name are lowercased; a
    /// deck must contain the term and, when valid-only is on, pass the cached validity check for
    /// the current mode.
    /// </summary>
    void UpdateFilteredDecks(DeckInfo[] unfilteredDecks)
    {
        filteredDecks.Clear();
        // A missing toggle counts as off, so every deck passes the validity check.
        bool showingValidOnly = validOnlyToggle && validOnlyToggle.IsOn;
        if ( !string.IsNullOrEmpty( currSearchTerm ) )
        {
            foreach (DeckInfo d in unfilteredDecks)
            {
                bool validOnlyCheck = !showingValidOnly || IsValidInCachedValidation( d );
                if ( d.deckName.ToLower().Contains( currSearchTerm ) && validOnlyCheck )
                {
                    filteredDecks.Add(d);
                }
            }
        }
        else
        {
            // Same valid-only rule as the search branch, with no name test.
            filteredDecks.AddRange( unfilteredDecks.Where( ( e ) => { return !showingValidOnly || IsValidInCachedValidation( e ); } ) );
        }
    }

    /// <summary>
    /// Reads only the cache; a deck with no cached entry counts as invalid and is hidden when
    /// valid-only is on.
    /// </summary>
    private bool IsValidInCachedValidation(DeckInfo deck)
    {
        if (curFormatDeckValidations.ContainsKey(deck.id))
        {
            return curFormatDeckValidations[deck.id].GetPackageForMode(HUBGameModeController.gameMode).isValid;
        }

        return false;
    }

    public void OpenCustomizationScreenForDeck(DeckInfo deckSelectedToChangeCustomizations)
    {
        deckCustomizer.SetupForDeck(deckSelectedToChangeCustomizations);
    }

    public void OpenCustomizationScreenForCurrentDeck()
    {
        DeckInfo currDeck = deckPanel.GetCurrentSelection();
        if( currDeck != null )
        {
            deckCustomizer.SetupForDeck(currDeck);
        }
    }

    /// <summary>
    /// The string is parsed ignoring case, so "expanded" and "EXPANDED" both work; a string that
    /// names no GameMode does nothing. The mode is set on HUBGameModeController first because
    /// validation, filtering and the panel all read it from there.
    /// </summary>
    public void SetCurrentFormatAndUpdateUI(string newFormat)
    {
        MatchLogic.GameMode deckModeToSet;
        if ( Enum.TryParse(newFormat, true, out deckModeToSet) )
        {
            HUBGameModeController.ChangeGameMode(deckModeToSet);
            ManagerSingleton<DeckValidationManager>.instance.SetCurrentFormat(deckModeToSet);
            UpdateCurFormatDeckValidations();
            FilterAndRefreshList(CurrDeckList);
            UpdateFormatHeader(deckModeToSet, HUBGameModeController.gameplayType);

            deckPanel.UpdatePanelGameMode(HUBGameModeController.gameMode);
            UpdateCurrentSelection( true );
        }
    }

    public void SetCurrentFormatAndUpdateUI(MatchLogic.GameMode newFormat)
    {
        SetCurrentFormatAndUpdateUI(newFormat.ToString());
    }

    /// <summary>
    /// Only stores the lowered term; the refresh is left to the debounce loop in TextSearchUpdate.
    /// </summary>
    public void OnSearchTextUpdated(string newSearchText)
    {
        currSearchTerm = newSearchText.ToLower();
    }

    /// <summary>
    /// Runs once per frame while the component is active and enabled. A term change stamps the time
    /// and flags an update; the refresh runs only after the term has been stable for
    /// textSearchCountdownTime. Example: typing at 10.00 s and stopping refreshes at the first
    /// frame at or after 10.29 s, and a keystroke at 10.20 s moves that to 10.49 s.
    /// </summary>
    IEnumerator TextSearchUpdate()
    {
        while ( isActiveAndEnabled )
        {
            if ( prevSearchTerm != currSearchTerm )
            {
                prevSearchTerm = currSearchTerm;
                currentSearchCountdown = Time.unscaledTime;
                textSearchNeedsUpdate = true;
            }
            else if ( ( Time.unscaledTime - currentSearchCountdown ) >= textSearchCountdownTime && textSearchNeedsUpdate )
            {
                RefreshCurrentList();
                UpdateCurrentSelection();
                textSearchNeedsUpdate = false;
            }
            yield return wfeof;
        }
        yield return null;
    }

    public void UpdateFormatForDeck( DeckInfo changedDeck, DeckFormat newFormat )
    {
        throw new NotImplementedException( "decks no longer store format information" );
    }

    /// <summary>
    /// Updates the main list and panel first, then deactivates every other entry in the portrait
    /// search list so only one entry there looks selected.
    /// </summary>
    public void DeckSelected( DeckInfo selection, DeckSelectEntry deckSelectEntry )
    {
        HandleDeckManagerSelection(selection, deckSelectEntry);
        HandlePortraitDeckSearchUniqueSelection(selection, deckSelectEntry);
    }

    private void HandlePortraitDeckSearchUniqueSelection(DeckInfo selection, DeckSelectEntry deckSelectEntry)
    {
        if (portraitDeckSearchList)
        {
            foreach (var entry in portraitDeckSearchList.ActiveDeckEntries)
            {
                if (entry != deckSelectEntry)
                {
                    entry.Deactivate();
                }
            }
        }
    }

    /// <summary>
    /// Ignored unless the panel reports it can update. Every other entry is deactivated, this one
    /// is activated, and the panel, settings drawer and info header all switch to the selected
    /// deck.
    /// </summary>
    private void HandleDeckManagerSelection(DeckInfo selection, DeckSelectEntry deckSelectEntry)
    {
        if( deckSelectEntry && deckPanel && deckPanel.CanUpdatePanel() )
        {
            foreach( var entry in deckList.ActiveDeckEntries )
            {
                if( entry != deckSelectEntry )
                {
                    entry.Deactivate();
                }
            }
            deckSelectEntry.Activate();
            // Tests currSelection before it is replaced, so the first automatic selection does not
            // open the drawer; only later selections made while the drawer is at Min do.
            if( currSelection != null && draggableDrawer && draggableDrawer.GetCurrDrawerState() == DraggableDrawer.DrawerState.Min )
            {
                // Only opens the drawer when it is closed.
                draggableDrawer.ToggleState();
            }
            currSelection = deckSelectEntry;
            deckPanel.UpdatePanel( selection, deckSelectEntry );

            if ( settingsDrawer )
            {
                settingsDrawer.SetCurrentDeck( selection );
            }
            if ( deckInfoHeader ) deckInfoHeader.UpdateHeader( selection );
        }
    }

    /// <summary>
    /// Does nothing when an entry is already selected or the main list has no entries; the Any
    /// check also keeps GetDefaultDeckEntry's Min from running on an empty sequence.
    /// </summary>
    public void SetDeckManagerDefaultSelection()
    {
        if (!currSelection && deckList.ActiveDeckEntries.Any())
        {
            DeckSelectEntry selection = GetDefaultDeckEntry();
            if (selection)
            {
                DeckSelected(selection.storedDeck, selection);
            }
        }
    }

    /// <summary>
    /// Picks by priority: the active deck for the current mode; otherwise the first starred entry
    /// in enumeration order; otherwise the entry with the lowest sibling index, which is the first
    /// one in the layout. Requires at least one active entry, since Min throws on an empty
    /// sequence.
    /// </summary>
    private DeckSelectEntry GetDefaultDeckEntry()
    {
        DeckInfo activeDeck;
        DeckValidationManager.TryGetActiveDeck(HUBGameModeController.gameMode, out activeDeck);

        int firstOnScreenSiblingIndex = deckList.ActiveDeckEntries.Min(e => e.transform.GetSiblingIndex());
        DeckSelectEntry favoriteEntry = null, firstOnScreenEntry = null;

        foreach (DeckSelectEntry entry in deckList.ActiveDeckEntries)
        {
            if (activeDeck != null && activeDeck.Equals(entry.storedDeck))
            {
                //always return early if the entry is found and valid
                return entry;
            }
            if (favoriteEntry == null && entry.storedDeck.IsStarred(HUBGameModeController.gameMode))
            {
                favoriteEntry = entry;
            }
            if (firstOnScreenEntry == null && entry.transform.GetSiblingIndex() == firstOnScreenSiblingIndex)
            {
                firstOnScreenEntry = entry;
            }
        }

        return (favoriteEntry != null) ? favoriteEntry : firstOnScreenEntry;
    }

    public void SettingsSelected(DeckInfo selection)
    {
        settingsDrawer.OpenForDeck(selection);
    }

    /// <summary>
    /// Requires a current selection; it reads currSelection.storedDeck directly.
    /// </summary>
    public void OpenSettingsDrawerForCurrentDeck()
    {
        settingsDrawer.OpenForDeck(currSelection.storedDeck);
    }

    /// <summary>
    /// Also reads currSelection directly, so a selection must exist when the options component is
    /// assigned.
    /// </summary>
    public void OpenLandscapeDeckOptions()
    {
        if ( landscapeDeckOptions )
        {
            landscapeDeckOptions.ShowPopup( currSelection.DeckName );
        }
    }

    // Loading setup to make sure deck is playable before going into offline mode.
    public void Settings_TestDeck()
    {
        AnywhereCoroutine.Instance.StartCoroutine( SwitchOfflineAndPlay() );
    }
    /// <summary>
    /// Validates the panel's deck while ignoring unowned cards, shows a blocker, sets the offline
    /// player settings with TEST gameplay and no timers, goes offline, then starts matchmaking. A
    /// matchmaking error switches back online and shows the invalid-deck popup.
    /// </summary>
    private IEnumerator SwitchOfflineAndPlay()
    {
        GlobalAudioCollection.instance.ResetMatchMusicVariables();
        MatchNetworkParser.ResetCachedStaticElements();
        // The search coroutine is stopped before the offline switch.
        if ( deckSearchCo != null )
        {
            AnywhereCoroutine.Instance.StopCoroutine( deckSearchCo );
        }

        DeckInfo currentlySelectedDeck = deckPanel.GetCurrentSelection();
        if ( !Rainier.Deck.DeckValidation.DeckValidationUtils.ValidateDeckIgnoreUnowned( currentlySelectedDeck ) )
        {
            ShowInvalidPopup();
            // An invalid deck ends the flow before the blocker appears and before going offline.
            yield break;
        }

        ManagerSingleton<RainierManager>.instance.popupBlocker.Show( new ClickBlocker.ShowParam
        {
            style = ClickBlocker.Style.PROGRESS_INDETERMINANT,
            locIdForHeader = "Global_Loading"
        } );
        OfflineAdapter.SetPlayerCustomization(new PlayerSettings()
        {
            name = NetworkProfile.GetPlayerName(),
            outfit = InventoryService.currentOutfit,
            gameMode = HUBGameModeController.gameMode,
            gameplayType = GameplayType.TEST,
            matchMode = MatchLogic.MatchMode.NORMAL,
            deckInfo = currentlySelectedDeck,
            useAutoSelect = true,
            useMatchTimer = false,
            useOperationTimer = false
        });
        // Waits for the offline switch to finish before recording the screen and joining
        // matchmaking.
        yield return ManagerSingleton<NetworkManager>.instance.SwitchOffline( true );
        ManagerSingleton<RainierManager>.instance.SetLastOpenedScreen();
        // On success OnMatchCreated takes over and loads the opponent avatar; the error delegate
        // reverts to online.
        NetworkMatchController.JoinMatchMaking(
            currentlySelectedDeck,
            GameplayType.TEST,
            HUBGameModeController.gameMode,
            "",
            OnMatchCreated,
            default,
            delegate ( NetworkMatchController.MatchmakeErrorContext context, ErrorResponse response )
            {
                AnywhereCoroutine.Instance.StartCoroutine( SwitchOnlineAndShowInvalidPopup() );
            }
        );
    }
    private IEnumerator SwitchOnlineAndShowInvalidPopup()
    {
        yield return ManagerSingleton<NetworkManager>.instance.SwitchOffline(false);
        ShowInvalidPopup();
    }
    /// <summary>
    /// Hides the loading blocker first, since it may still be up from the test-match flow. The
    /// popup data is built the first time it is needed and cached in the fields below.
    /// </summary>
    private void ShowInvalidPopup()
    {
        ManagerSingleton<RainierManager>.instance.popupBlocker.Hide();

        if ( invalidTestDeckPopup == null )
        {
            invalidTestDeckPopup = new ModalPopupSetupData( "invalid_deck", null, new List<BottomButtonSetup>
                {
                    new BottomButtonSetup(
                        true,
                        "global_cancel",
                        true)
                },
                new AuxiliaryButtonSetup( false ),
                ModalElementContainer.BlockerState.BLOCK,
                CommonPopupSettings.PopupWidth,
                Vector2.zero
            );
        }

        // Only the message list for the current mode is built. The mode check repeats on the setup
        // call to pick the matching list.
        if ( HUBGameModeController.gameMode == MatchLogic.GameMode.EXPANDED && invalidExpandedTestDeck == null )
        {
            invalidExpandedTestDeck = new List<ModalDrawerOption.ModalOptionSetupData>
            {
                new SimpleMessageModalOption.SimpleMessageSetupData( "home_testdeck_nolongervalid_expanded", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId )
            };
        }
        else if ( HUBGameModeController.gameMode == MatchLogic.GameMode.STANDARD && invalidStandardTestDeck == null )
        {
            invalidStandardTestDeck = new List<ModalDrawerOption.ModalOptionSetupData>
            {
                new SimpleMessageModalOption.SimpleMessageSetupData( "home_testdeck_nolongervalid_standard", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId )
            };
        }

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer( invalidTestDeckPopup,
            HUBGameModeController.gameMode == GameMode.EXPANDED ? invalidExpandedTestDeck : invalidStandardTestDeck );
    }

    private ModalPopupSetupData invalidTestDeckPopup;
    private List<ModalDrawerOption.ModalOptionSetupData> invalidStandardTestDeck = null;
    private List<ModalDrawerOption.ModalOptionSetupData> invalidExpandedTestDeck = null;

    /// <summary>
    /// Stores the player details, treats index 1 as the opponent, and packs the opponent's outfit
    /// into a colon-separated string with one slot per customization type in enum order, writing
    /// "none" for missing slots. Example with three types where only the first and third are set:
    /// "a:none:c". A missing outfit gives an empty string.
    /// </summary>
    private void OnMatchCreated(PlayerDetails[] playerDetails)
    {
        NetworkMatchController.playerDetails = playerDetails;
        PlayerDetails opponentDetails = playerDetails[1];
        string avatarData = "";
        if (opponentDetails.outfit != null && opponentDetails.outfit.customizations != null)
        {
            StringBuilder outfitData = new StringBuilder();
            for (int i = 0; i < (int)AvatarCustomizationType.AVATAR_CUSTOM_SIZE; ++i)
            {
                AvatarCustomizationType type = (AvatarCustomizationType)i;
                if (opponentDetails.outfit != null && opponentDetails.outfit.customizations != null)
                {
                    string data;
                    if (opponentDetails.outfit.customizations.TryGetValue(type, out data))
                    {
                        outfitData.Append(data);
                    }
                    else
                    {
                        outfitData.Append("none");
                    }
                }
                else
                {
                    outfitData.Append("none");
                }

                // The separator is added after every slot except the last, so the string never
                // ends with a colon.
                if (i < ((int)AvatarCustomizationType.AVATAR_CUSTOM_SIZE - 1))
                {
                    outfitData.Append(":");
                }
            }
            avatarData = outfitData.ToString();
        }

        AnywhereCoroutine.Instance.StartCoroutine(ManagerSingleton<AvatarManager>.instance.LoadOpponentAvatar(avatarData, AvatarLoaded));
    }

    /// <summary>
    /// Hides the blocker and starts the offline match whether or not loading succeeded.
    /// </summary>
    private void AvatarLoaded(bool successful)
    {
        ManagerSingleton<RainierManager>.instance.popupBlocker.Hide();
        NetworkMatchController.StartOfflineMatch();
    }

    /// <summary>
    /// Stars or unstars the deck for the current mode only, saves it, syncs the panel toggle, then
    /// regroups, because FAVORITES ordering depends on the flag, and reselects with a forced panel
    /// update.
    /// </summary>
    public void FavoriteStatusModified(DeckInfo modifiedDeck, bool isFavorite)
    {
        modifiedDeck.SetStarred(isFavorite, HUBGameModeController.gameMode);
        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(modifiedDeck);
        UpdateDeckPanelFavoriteStatus(modifiedDeck, isFavorite);
        FilterAndRefreshList(CurrDeckList);
        UpdateCurrentSelection(true);
    }

    /// <summary>
    /// The panel toggle is set without firing its event when the panel shows this deck. The current
    /// entry is deactivated so the UpdateCurrentSelection that follows can reactivate whichever
    /// entry now matches.
    /// </summary>
    public void UpdateDeckPanelFavoriteStatus(DeckInfo modifiedDeck, bool isFavorite)
    {
        if ( deckPanel && modifiedDeck.Equals(deckPanel.GetCurrentSelection()) && deckPanel.favoriteToggle)
        {
            deckPanel.favoriteToggle.SetState_Silent(isFavorite);
        }

        if( currSelection )
        {
            currSelection.Deactivate();
        }
    }

    public void DeactivateCurrentSelection()
    {
        if ( currSelection)
        {
            currSelection.Deactivate();
        }
    }

    /// <summary>
    /// Makes the list match the panel: the entry whose deck id ordinally equals the panel's current
    /// deck id is activated and becomes currSelection, and all others are deactivated. The panel
    /// must have a current deck. If none matches, for example after the deck was filtered out, a
    /// default entry is chosen instead.
    /// </summary>
    public void UpdateCurrentSelection(bool forceUpdatePanel = false)
    {
        if ( deckPanel )
        {
            bool deckSelected = false;
            foreach( var entry in deckList.ActiveDeckEntries )
            {
                if( string.CompareOrdinal(entry.storedDeck.id, deckPanel.GetCurrentSelection().id) == 0 )
                {
                    deckSelected = true;
                    // forceUpdatePanel lets callers redraw the panel even when it already shows
                    // this deck, e.g. after a format change.
                    deckPanel.UpdatePanel( entry.storedDeck, entry, forceUpdatePanel );
                    entry.Activate();
                    currSelection = entry;
                    if ( deckInfoHeader ) deckInfoHeader.UpdateHeader( entry.storedDeck );
                }
                else
                {
                    entry.Deactivate();
                }
            }
            if( !deckSelected )
            {
                currSelection = null;
                SetDeckManagerDefaultSelection();
            }
        }
    }

    /// <summary>
    /// Opens the create-deck drawer with the option list for the current mode; any mode other than
    /// EXPANDED uses the standard list.
    /// </summary>
    public void CreateNewDeckButtonActions()
    {
        ModalDrawerBuilder genericModalDrawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation( GameManager.IsLandscapeAspectRatio() ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait );
        ModalDrawerSetupData createDecklDrawer = new ModalDrawerSetupData( "ui_create_deck",  null,
            new BottomButtonSetup( true, "global_close", true ),
            new AuxiliaryButtonSetup(),
            ModalElementContainer.BlockerState.CLOSE,
            UIDrawer.ModalDrawerHeaderType.DEFAULT );
        if (HUBGameModeController.gameMode == MatchLogic.GameMode.EXPANDED)
        {
            genericModalDrawer.SetupModalDrawer(createDecklDrawer, createDeckExpandedPopupOptions);
        }
        else
        {
            genericModalDrawer.SetupModalDrawer(createDecklDrawer, createDeckStandardPopupOptions);
        }
    }

    public void CreateEmptyStandardDeck()
    {
        AddDeckAndOpenEditor( CreateNewDefaultDeckInfo() );
    }

    /// <summary>
    /// Copies the template so the serialized default stays unchanged, resolves the localized name,
    /// then makes it unique; e.g. if a deck with the resolved name already exists, the copy gets
    /// the same name followed by " 2".
    /// </summary>
    public DeckInfo CreateNewDefaultDeckInfo()
    {
        DeckInfo newDeck = DeckInfo.Copy( defaultDeckInfo );
        newDeck.deckName = LocalizationManager.Instance.GetString( newDeck.deckName );
        newDeck.deckName = CreateNameForDuplicatedDeck( newDeck.deckName );
        return newDeck;
    }

    /// <summary>
    /// Order matters: the deck is added and the cache cleared, the list is refreshed so an entry
    /// exists, the panel is pointed at the deck, and only then can UpdateCurrentSelection find and
    /// activate that entry by id.
    /// </summary>
    public void AddDeckAndOpenEditor( DeckInfo deck )
    {
        AddDeckToFormatList( deck );
        RefreshCurrentList();

        if( deckPanel )
        {
            deckPanel.UpdatePanelWithDeckInfo( deck );
        }
        UpdateCurrentSelection();

        // Should be done, cede control to deckEditor til it's finished editing.
        if ( deckEditor )
        {
            deckEditor.SetCardRowPrefabForAspect();
            deckEditor.SetupForDeck( deck );
        }
    }

    /// <summary>
    /// Chooses the deck in filteredDecks with the latest standard last-played time, whatever the
    /// current mode; on ties the earlier deck in the list is kept. Does nothing when the filtered
    /// list is empty.
    /// </summary>
    public void SelectRecentAndOpenEditor()
    {
        if (!filteredDecks.Any()) return;

        DeckInfo recentDeck = filteredDecks[0];
        for (int i = 1; i < filteredDecks.Count; i++)
        {
            if ( filteredDecks[i].GetLastPlayed(GameMode.STANDARD) > recentDeck.GetLastPlayed(GameMode.STANDARD) )
            {
                recentDeck = filteredDecks[i];
            }
        }

        RefreshCurrentList();

        if ( deckPanel )
        {
            deckPanel.UpdatePanelWithDeckInfo( recentDeck );
        }
        UpdateCurrentSelection();

        // Should be done, cede control to deckEditor til it's finished editing.
        if ( deckEditor )
        {
            deckEditor.SetCardRowPrefabForAspect();
            deckEditor.SetupForDeck( recentDeck );
        }
    }

    public void BeginImportDeckFromClipboard()
    {
        AnywhereCoroutine.Instance.StartCoroutine( ImportDeckFromClipboard() );
    }

    /// <summary>
    /// Shows a pending overlay if one exists, waits for import data, reads the clipboard through a
    /// multiline TextEditor, and tries to build a deck, using CreateNewDefaultDeckInfo to make its
    /// base. Every attempt is sent to telemetry. Success opens the editor; each failure state shows
    /// a failure message and then a drawer listing reasons.
    /// </summary>
    private IEnumerator ImportDeckFromClipboard()
    {
        PurchaseRequestOverlay pendingImportOverlay = ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay;
        if (pendingImportOverlay)
        {
            ManagerSingleton<OverlayManager>.instance.OpenOverlay( pendingImportOverlay );
            pendingImportOverlay.SetDisplayText( "ui_importing_deck", false );
        }

        yield return MonoSingleton<DeckImportDataManager>.instance.RequestDeckImportData();

        // With no import data, the clipboard is not read.
        if (MonoSingleton<DeckImportDataManager>.instance.DeckImportInfo != null)
        {
            TextEditor textEditor = new TextEditor();
            textEditor.multiline = true;
            textEditor.Paste();

            DeckImportData.ImportedDeckInfo importedDeckInfo = MonoSingleton<DeckImportDataManager>.instance.DeckImportInfo.TryImportDeck(
                textEditor.text, CreateNewDefaultDeckInfo );

            ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send( new DeckImportEvent( importedDeckInfo ) );

            switch (importedDeckInfo.deckImportState)
            {
                case DeckImportData.ImportedDeckInfo.DeckImportState.VALID_IMPORTED:
                    pendingImportOverlay.SetDisplayText( "ui_deck_import_success", false );
                    yield return new WaitForSeconds( 1f ); // Give 1 second to read deck import success
                    ManagerSingleton<OverlayManager>.instance.CloseOverlay( pendingImportOverlay );
                    AddDeckAndOpenEditor( importedDeckInfo.deckInfo );
                    yield break;
                case DeckImportData.ImportedDeckInfo.DeckImportState.INVALID_CARDS:
                    pendingImportOverlay.SetDisplayText( "ui_deck_import_failed", false );
                    break;
                case DeckImportData.ImportedDeckInfo.DeckImportState.TOO_MANY_CARDS:
                    pendingImportOverlay.SetDisplayText( "ui_deck_import_failed", false );
                    break;
                case DeckImportData.ImportedDeckInfo.DeckImportState.NO_CARDS:
                    pendingImportOverlay.SetDisplayText( "ui_deck_import_failed", false );
                    break;
            }

            yield return new WaitForSeconds( 1f ); // Give 1 second to read deck import failed
            ManagerSingleton<OverlayManager>.instance.CloseOverlay( pendingImportOverlay );

            ModalDrawerBuilder genericModalDrawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation( GameManager.IsLandscapeAspectRatio() ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait );
            ModalDrawerSetupData createDecklDrawer = new ModalDrawerSetupData( "ui_deck_import_reasons_failed", null,
                new BottomButtonSetup( true, "global_close", true ),
                new AuxiliaryButtonSetup(),
                ModalElementContainer.BlockerState.CLOSE,
                UIDrawer.ModalDrawerHeaderType.DEFAULT );
            genericModalDrawer.SetupModalDrawer( createDecklDrawer, CreateModalOptionsForInvalidImportDeck( importedDeckInfo ) );
        }
    }

    // Shared list reused for each import error popup
    private static List<SimpleMessageModalOption.SimpleMessageSetupData> deckImportErrors = new List<SimpleMessageModalOption.SimpleMessageSetupData>();

    /// <summary>
    /// Invalid cards each yield one raw-text entry: the original import line, a newline, then the
    /// localized reason. TOO_MANY_CARDS and NO_CARDS yield a single localized message; other states
    /// leave the list empty.
    /// </summary>
    private IEnumerable<SimpleMessageModalOption.SimpleMessageSetupData> CreateModalOptionsForInvalidImportDeck( DeckImportData.ImportedDeckInfo importedDeck )
    {
        deckImportErrors.Clear();
        var deckImportState = importedDeck.deckImportState;
        switch (deckImportState)
        {
            case DeckImportData.ImportedDeckInfo.DeckImportState.INVALID_CARDS:
                foreach (DeckImportData.ImportedCard card in importedDeck.invalidCards)
                {
                    // Stays empty for card states not listed below, so the localization lookup
                    // gets an empty id.
                    string importError = "";
                    switch (card.GetCardImportState())
                    {
                        case DeckImportData.CardImportState.CARD_NOT_FOUND:
                            importError = "ui_deck_import_card_not_found";
                            break;
                        case DeckImportData.CardImportState.INVALID_SET_ID:
                            importError = "ui_deck_import_invalid_set_id";
                            break;
                        case DeckImportData.CardImportState.INVALID_ENERGY_INDEX:
                            importError = "ui_deck_import_invalid_energy_name";
                            break;
                        case DeckImportData.CardImportState.INVALID_CARD_QUANTITY:
                            importError = "ui_deck_import_card_quantity";
                            break;
                    }
                    deckImportErrors.Add(new SimpleMessageModalOption.SimpleMessageSetupData(card.ImportLine + "\n" + LocalizationManager.Instance.GetString(importError), SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText));
                }
                break;
            case DeckImportData.ImportedDeckInfo.DeckImportState.TOO_MANY_CARDS:
                deckImportErrors.Add(new SimpleMessageModalOption.SimpleMessageSetupData( "ui_deck_import_too_many_cards", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId ) );
                break;
            case DeckImportData.ImportedDeckInfo.DeckImportState.NO_CARDS:
                deckImportErrors.Add(new SimpleMessageModalOption.SimpleMessageSetupData( "ui_deck_import_no_cards", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId ) );
                break;
        }
        return deckImportErrors;
    }

    /// <summary>
    /// toggleState is not read; filtering reads validOnlyToggle.IsOn directly. The early return
    /// skips refreshes fired before the managers exist, e.g. while the toggle is being set up.
    /// </summary>
    public void ValidOnlyToggled( bool toggleState )
    {
        // Making sure the managers have been set up before refreshing
        if ( !ManagerSingleton<GameManager>.instance.initializedManagers ) return;

        RefreshCurrentList();
        UpdateCurrentSelection();
    }

    public void UpdateDeckGroupingOption( DeckGroupingToggleGroup.DeckGrouping deckGrouping )
    {
        if ( deckGrouping != currDeckGrouping )
        {
            currDeckGrouping = deckGrouping;
            RefreshCurrentList();
            UpdateCurrentSelection();
        }
    }

    public void OnFormatToggle()
    {
        SwapDeckFormat();
    }

    /// <summary>
    /// Toggles only between STANDARD and EXPANDED; any other mode leaves modeChange false and
    /// nothing happens.
    /// </summary>
    void SwapDeckFormat()
    {
        MatchLogic.GameMode newMode = MatchLogic.GameMode.NULL;
        bool modeChange = false;
        switch ( HUBGameModeController.gameMode )
        {
            case GameMode.STANDARD:
                newMode = GameMode.EXPANDED;
                modeChange = true;
                break;
            case GameMode.EXPANDED:
                newMode = GameMode.STANDARD;
                modeChange = true;
                break;
        }
        if ( modeChange )
        {
            SetCurrentFormatAndUpdateUI( newMode );
        }
    }

    void UpdateFormatHeader(MatchLogic.GameMode deckFormat, GameplayType gameplayType)
    {
        UpdatePortraitFormatHeader( deckFormat, gameplayType );
        UpdateFormatButtons( deckFormat, gameplayType );
    }

    /// <summary>
    /// STANDARD gameplay hides both buttons and clears their art. Otherwise only the button for the
    /// current format is shown and its art set to white; other formats change nothing. A missing
    /// button logs a warning and skips all of this.
    /// </summary>
    void UpdateFormatButtons(MatchLogic.GameMode deckFormat, GameplayType gameplayType)
    {
        if ( standardFormatButton == null || expandedFormatButton == null )
        {
            Debug.LogWarning( "Format Buttons Missing: standardFormatButton or expandedFormatButton is not set." );
            return;
        }

        if ( gameplayType == GameplayType.STANDARD )
        {
            standardFormatButton.SetActive( false );
            expandedFormatButton.SetActive( false );

            if ( standardFormatButtonArt != null && expandedFormatButtonArt != null )
            {
                standardFormatButtonArt.color = Color.clear;
                expandedFormatButtonArt.color = Color.clear;
            }
            return;
        }

        switch ( deckFormat )
        {
            case GameMode.STANDARD:
            {
                standardFormatButton.SetActive( true );
                expandedFormatButton.SetActive( false );
                if ( standardFormatButtonArt != null )
                {
                    standardFormatButtonArt.color = Color.white;
                }
                break;
            }
            case GameMode.EXPANDED:
            {
                standardFormatButton.SetActive( false );
                expandedFormatButton.SetActive( true );
                if ( expandedFormatButtonArt != null )
                {
                    expandedFormatButtonArt.color = Color.white;
                }
                break;
            }
        }
    }

    // Portrait, see UpdateFormatButtons for landscape
    void UpdatePortraitFormatHeader( MatchLogic.GameMode deckFormat, GameplayType gameplayType )
    {
        if ( Screen.orientation != ScreenOrientation.LandscapeLeft )
        {
            if ( portraitStandardHeader == null || portraitExpandedHeader == null )
            {
                return;
            }

            if ( gameplayType == GameplayType.STANDARD )
            {
                portraitStandardHeader.SetActive( true );
                portraitExpandedHeader.SetActive( false );
            }
            else
            {
                switch ( deckFormat )
                {
                    case GameMode.STANDARD:
                    {
                        portraitStandardHeader.SetActive( true );
                        portraitExpandedHeader.SetActive( false );
                    }
                    break;
                    case GameMode.EXPANDED:
                    {
                        portraitStandardHeader.SetActive( false );
                        portraitExpandedHeader.SetActive( true );
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Splits filteredDecks by the predicate into a top and a bottom list, sorts each with its own
    /// comparison, and writes them back top first. List.Sort is not stable, so decks that compare
    /// equal may change relative order.
    /// </summary>
    private void GroupAndSortByMethod( Func<DeckInfo, bool> method, Comparison<DeckInfo> topSort, Comparison<DeckInfo> bottomSort )
    {
        List<DeckInfo> topList = new List<DeckInfo>();
        List<DeckInfo> botList = new List<DeckInfo>();

        foreach( var deck in filteredDecks )
        {
            if (method( deck ))
            {
                topList.Add( deck );
            }
            else
            {
                botList.Add( deck );
            }
        }
        topList.Sort( topSort );
        botList.Sort( bottomSort );
        filteredDecks.Clear();
        filteredDecks.AddRange( topList );
        filteredDecks.AddRange( botList );
    }

    /// <summary>
    /// Flips the underlying Unity toggle; the list refresh is left to whatever handlers that toggle
    /// has.
    /// </summary>
    public void PortraitAnimatedToggleActions()
    {
        if( validOnlyToggle )
        {
            validOnlyToggle.MyToggle.isOn = !validOnlyToggle.MyToggle.isOn;
        }
    }

    /// <summary>
    /// Saves the deck to inventory first, then sets it active for the mode. The callback refreshes
    /// the active tags, shows the header indicator and forwards the result flag, and it does so
    /// whether or not the flag is true.
    /// </summary>
    public void SetCurrentActiveDeck( DeckInfo activeDeck, MatchLogic.GameMode gameMode, Action<bool> onComplete )
    {
        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(activeDeck);

        DeckValidationManager.SetActiveDeck( gameMode, activeDeck.id, ( b ) => {
            RefreshActiveDeckTag( activeDeck, gameMode );
            if ( deckInfoHeader && deckInfoHeader.activeDeckIndicator )
            {
                deckInfoHeader.activeDeckIndicator.SetActive( true );
            }
            onComplete?.Invoke( b );
        } );
    }

    /// <summary>
    /// Recomputes both the standard and expanded active flags for every visible entry, so a deck
    /// that was active before loses its highlight. activeDeck is not read.
    /// </summary>
    private void RefreshActiveDeckTag( DeckInfo activeDeck, MatchLogic.GameMode gameMode )
    {
        foreach( var entry in deckList.ActiveDeckEntries )
        {
            bool activeForStandard = IsActiveDeckForMode( MatchLogic.GameMode.STANDARD, entry.storedDeck );
            bool activeForExpanded = IsActiveDeckForMode( MatchLogic.GameMode.EXPANDED, entry.storedDeck );

            entry.SetActiveHighlight( activeForStandard, activeForExpanded, gameMode );
        }
    }

    /// <summary>
    /// Compares with DeckInfo.Equals; with no active deck for the mode the result is false.
    /// </summary>
    public static bool IsActiveDeckForMode( MatchLogic.GameMode gameMode, DeckInfo comparedDeck )
    {
        DeckInfo activeDeck;
        DeckValidationManager.TryGetActiveDeck(gameMode, out activeDeck);
        return activeDeck?.Equals(comparedDeck) ?? false;
    }
    /// <summary>
    /// True when the deck is active in either format; DeleteDeck uses this to refuse deletion.
    /// </summary>
    public static bool IsActiveDeck( DeckInfo comparedDeck )
    {
        return IsActiveDeckForMode( MatchLogic.GameMode.STANDARD, comparedDeck )
            || IsActiveDeckForMode( MatchLogic.GameMode.EXPANDED, comparedDeck );
    }

    /// <summary>
    /// Reports null at once when there are no decks. A custom deck from the command line takes
    /// priority even if it is not in the list. Otherwise the first deck valid for the mode, in
    /// CurrDeckList order, is set active; onComplete then runs only if that succeeds. With no valid
    /// deck, null is reported.
    /// </summary>
    public void SetFirstActiveDeck(GameMode gameMode, Action<DeckInfo> onComplete)
    {
        if ( CurrDeckList.Length == 0 )
        { 
            onComplete?.Invoke(null);
            return;
        }

        if ( ManagerSingleton<CommandLineOptionsProvider>.instance.CustomDeck != null )
        {
            SetCurrentActiveDeck( ManagerSingleton<CommandLineOptionsProvider>.instance.CustomDeck,
                gameMode, ( b ) => {
                onComplete?.Invoke( ManagerSingleton<CommandLineOptionsProvider>.instance.CustomDeck );
            } );
            return;
        }

        foreach (DeckInfo deck in CurrDeckList)
        {
            if (deck.IsValid( gameMode ))
            {
                // Uses the validity flag stored on the deck by DeckValidPackageAndTime or
                // SetValid, not a fresh validation.
                DeckValidationManager.SetActiveDeck( gameMode, deck.id, ( b ) => 
                {
                    if( b )
                    {
                        RefreshActiveDeckTag( deck, gameMode );
                        onComplete?.Invoke( deck );
                    }
                } );

                //return either way since we don't want to continue just because we failed
                return;
            }
        }
        
        onComplete?.Invoke(null);
    }

    // Utilize a number when the name is already in use. DECK_NAME 1, DECK_NAME 2..
    // Does not increment number if you're looking at the deck name, say if you already
    // have 3 duplicated and you duplicate your 1 your next deck name becomes 4 (not two and a three)
    public string CreateNameForDuplicatedDeck(string originalDeckName)
    {
        // Set to true as soon as any deck carries exactly this name (ordinal comparison); if none
        // does, the name is returned unchanged.
        bool noDeckHasMatchingName = false;
        for ( int i = 0; i < CurrDeckList.Length; ++i )
        {
            if( string.CompareOrdinal(CurrDeckList[i].deckName, originalDeckName) == 0 )
            {
                noDeckHasMatchingName = true;
                break;
            }
        }
        if( !noDeckHasMatchingName )
        {
            return originalDeckName;
        }

        // Splits a name into a base and a trailing number separated by whitespace; "Fire 12" gives
        // base "Fire" and number "12", while "Fire" does not match, so both groups are empty.
        string regexPattern = @"^(?<deckName>.*)[\s]+(?<copyNum>[0-9]+$)";
        Match match = Regex.Match( originalDeckName, regexPattern );
        string deckName = match.Groups["deckName"].Value;
        // Without a trailing number the whole name is the base and the count starts at 2. A number
        // that does not fit in an int also falls back to 2.
        deckName = string.IsNullOrEmpty( deckName ) ? originalDeckName : deckName;
        string copyNumCheck = match.Groups["copyNum"].Value;
        long copyNum = 2;
        if (int.TryParse( copyNumCheck, out var parsedCopyNum ))
        {
            copyNum = parsedCopyNum;
        }

        // Raises the number past every deck sharing the base. Example: with "Fire", "Fire 2" and
        // "Fire 3" present, duplicating "Fire" or "Fire 2" starts at 2, moves to 3, then 4, and
        // returns "Fire 4".
        for ( int i = 0; i < CurrDeckList.Length; ++i )
        {
            Match checkMatch = Regex.Match( CurrDeckList[i].deckName, regexPattern );
            if( deckName == checkMatch.Groups["deckName"].Value )
            {
                string checkCopyNum = checkMatch.Groups["copyNum"].Value;
                if ( !string.IsNullOrEmpty( checkCopyNum ) && long.TryParse( checkCopyNum, out var myNum ) )
                {
                    copyNum = Math.Max( copyNum, myNum + 1 );
                }
            }
        }

        return $"{deckName} {copyNum}";
    }

    /// <summary>
    /// Exit is allowed when there is no editor or it is not active; otherwise the editor decides,
    /// for example so it can handle unsaved edits.
    /// </summary>
    public override bool CanExit(MainMenuNavigation navigation, Action navigationAction)
    {
        return deckEditor == null || !deckEditor.IsEditorActive || deckEditor.CanExit(navigation, navigationAction);
    }

    /// <summary>
    /// In landscape, when the return-to-friend-match button is showing, its click handlers run as
    /// if pressed; otherwise the play screen opens. Portrait goes back one screen through
    /// navigation.
    /// </summary>
    public void LeaveDeckManager()
    {
        if ( GameManager.IsLandscapeAspectRatio() )
        {
            if ( returnToFriendJoinMatchButton != null && returnToFriendJoinMatchButton.gameObject.activeInHierarchy )
            {
                returnToFriendJoinMatchButton.onClick.Invoke();
            }
            else
            {
                mainMenuController.OpenPlayScreen();
            }
        }
        else
        {
            mainMenuController.navigation.GoToPreviousScreen();
        }
        return;
    }
}

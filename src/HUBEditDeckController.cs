/*
 * Drives the deck editing screen: SetupForDeck wraps a DeckInfo in a DataRowDeck and hands that
 * one working copy to the deck panel, collection drawer, add-card overlay and category selector
 * before activating the screen. Card changes go through AddCard and RemoveCard, which change the
 * DataRowDeck and then rerun validity, header counts, stack views and the valid/invalid button
 * through UpdateEditDeckUIAfterChange. While active, a coroutine saves decks to disk on a fixed
 * period, and deactivation stops it and saves to disk and to the service. Leaving is gated by
 * CanExit, which shows a validation popup for an invalid deck unless navigateOverrideEnabled is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using Rainier;
using UnityEngine.UI;
using CardDatabase.DataAccess;
using LANNOLIX.Commands;
using LANNOLIX.Extensions;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using TMPro;
using _Rainier._Core.Scripts.Utils;
using Rainier.Deck.DeckValidation;


public class HUBEditDeckController : HUBScreenController
{
    /// <summary>
    /// Overlay that shows validation results; OpenDeckValidationPopupWithMode does nothing while
    /// this is unassigned.
    /// </summary>
    [Header("External Required References")] [SerializeField]
    private DeckValidityOverlay deckValidPopup;

    [SerializeField] private HUBDeckCustomizationController deckCustomizer;
    [SerializeField] private ModalDrawerBuilder modalDrawer;
    [SerializeField] private MainMenuController mainMenu;

    [Header("Required References")] [SerializeField]
    private ModifiedDeckPanel deckPanel;

    [SerializeField] private DeckPanel_L _deckPanelL;
    [SerializeField] private PopulateCollectionDrawer collectionDrawer;
    [SerializeField] private GlobalCategorySelector categorySelector;

    [SerializeField] private DeckCountDisplay deckCountDisplay;
    [SerializeField] private TextMeshProUGUI deckNameText;
    [SerializeField] private DeckCustomizationTrio deckCustomizationDisplay;
    [SerializeField] private ScrollerController scrollerController;

    /// <summary>
    /// Row prefabs swapped into the scroller by SetCardRowPrefabForAspect; the 4:3 row also applies
    /// cardRowHeightFor43Aspect, while the 3:4 row keeps the current cell height.
    /// </summary>
    [Header("Optional References")] [SerializeField]
    private CardThumbnailCellView cardRowFor43Aspect;

    [SerializeField] private float cardRowHeightFor43Aspect;
    [SerializeField] private CardThumbnailCellView cardRowFor34Aspect;

    [SerializeField] private AnimatedSetActive landscapeSortingOverlay;
    [SerializeField] private AnimatedSetActive landscapeFilterOverlay;

    [SerializeField] private Image deckHeaderBackground;

    [Tooltip("Prefix for loc. The CardCategory is appended to the end to make the whole loc Id")] [SerializeField]
    private string categorySelectedLocPrefix = "selectedCategory_";

    [Header("Selected Filter Category")] [SerializeField]
    private LocText categorySelectedText;

    [SerializeField] private GameObject deckHeaderStandard;
    [SerializeField] private GameObject deckHeaderExpanded;
    [SerializeField] private DeckTitleEditBar deckNameEditor;
    [SerializeField] private GameObject deckValidButton;
    [SerializeField] private GameObject deckInvalidButton;
    [SerializeField] private HUBGroupController renameDeckPopup;
    [SerializeField] private AutomaticVerticalExpander collectionDrawerExpander;
    [SerializeField] private DragSelectionScrollRect dragSelectScrollRect;
    [SerializeField] private DeckExportToClipboard exportToClipboard;
    [SerializeField] private LandscapeDeckOptions landscapeDeckOptions;

    [SerializeField, Tooltip("Parent transform dragged card is created at.")]
    private Transform dragParent;

    /// <summary>
    /// The deck being edited; renaming writes its name directly and pushes it to the inventory,
    /// while card changes go through dataDeck.
    /// </summary>
    private SharedSDKUtils.DeckInfo deck;
    /// <summary>
    /// Built from deck in SetupForDeck and shared with the deck panel, collection drawer and
    /// add-card overlay, so all of them see each edit; it is null until SetupForDeck runs, which
    /// CanAddCard checks, while RemoveCard, UpdateEditDeckUIAfterChange and CanExit expect it to be
    /// set.
    /// </summary>
    private DataRowDeck dataDeck;
    private string lastValidName;
    private DeckValidationService.DeckValidPackage deckValidation;

    /// <summary>
    /// One cached end-of-frame wait shared by the popup-opening coroutines, so no new wait object
    /// is created on each run.
    /// </summary>
    private static readonly WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
    /// <summary>
    /// Non-null while a validation popup is waiting to open, which makes repeated
    /// Settings_OpenValidateMenu calls start only one coroutine.
    /// </summary>
    private Coroutine deckValidationPopupCo;
    
    [Header("Configurable")]
    public float autoSavePeriodSeconds = 15f;
    /// <summary>
    /// Built once in Awake from autoSavePeriodSeconds, so changing the public field afterwards does
    /// not change the save interval.
    /// </summary>
    private WaitForSeconds autoSavePeriod;
    /// <summary>
    /// Handle of the auto-save loop started in OnActivate, kept so OnDeactivate can stop that loop.
    /// </summary>
    private Coroutine autoSaveCo;

    /// <summary>
    /// Set true only for the length of one navigation call so CanExit lets it through without
    /// validating; deck deletion and the validation popup's confirm action use it.
    /// </summary>
    private bool navigateOverrideEnabled;

    // Prevent scrolling on collection cards while a deck drag is underway
    private UnityEngine.UI.ScrollRect collectionScrollRect;
    /// <summary>
    /// Original sensitivity captured in Awake so EnableCollectionScroll can restore it after
    /// zeroing it.
    /// </summary>
    private float collectionScrollSensitivity;

    public static bool IsEditorDragging { get; set; } = false;
    protected override bool _canSwipe => false;
    /// <summary>
    /// Expression-bodied, so the landscape check runs on every read and the top HUD shows only in
    /// landscape.
    /// </summary>
    protected override bool _showTopHud => GameManager.IsLandscapeAspectRatio();
    protected override bool _showBottomHud => false;

    public override HUBScreenController.ScreenToReopen screenToReopen => HUBScreenController.ScreenToReopen.DeckEditor;

    public ModifiedDeckPanel DeckPanel => deckPanel;
    public PopulateCollectionDrawer CollectionDrawer => collectionDrawer;

    public bool IsEditorActive { get; private set; }

    public DataRowDeck DataDeck => dataDeck;

    /// <summary>
    /// Registers for category changes and caches the scroll state in Awake, before Start, so the
    /// category label and EnableCollectionScroll work from the first setup.
    /// </summary>
    private void Awake()
    {
        autoSavePeriod = new WaitForSeconds(autoSavePeriodSeconds);
        categorySelector.AddCategoryChangedCallback(OnCategoryChanged);
        CacheCollectionScrollRectItems();
    }

    /// Gets the collection's scroll rect component and caches it locally
    private void CacheCollectionScrollRectItems()
    {
        // Only the drawer's own GameObject is searched; when it has no ScrollRect,
        // EnableCollectionScroll changes nothing.
        collectionScrollRect = collectionDrawer.gameObject.GetComponent<ScrollRect>();

        if (collectionScrollRect != null)
        {
            collectionScrollSensitivity = collectionScrollRect.scrollSensitivity;
        }
    }

    /// <summary>
    /// Removes the callback added in Awake so the selector no longer calls into this destroyed
    /// controller.
    /// </summary>
    private void OnDestroy()
    {
        categorySelector.RemoveCategoryChangedCallback(OnCategoryChanged);
    }

    private void OnCategoryChanged(CardCategory cardCategory)
    {
        UpdateSelectedCardCategoryText(cardCategory);
    }

    private void UpdateSelectedCardCategoryText(CardCategory cardCategory)
    {
        if (categorySelectedText != null)
        {
            // The localization ID is the prefix with the category's string form appended, so the
            // default prefix and a category named X give selectedCategory_X.
            categorySelectedText.SetTextByID(categorySelectedLocPrefix + cardCategory);
        }
    }

    /// <summary>
    /// Must run before the screen is used. It resets filters and sorting to defaults for the
    /// current game mode, builds a fresh DataRowDeck and binds each consumer to it before Activate,
    /// so all of them work on the same deck. The validation button and header update after
    /// activation, and the landscape panel, expander and add-card overlay steps are skipped when
    /// those references are missing.
    /// </summary>
    public void SetupForDeck(DeckInfo deck)
    {
        this.deck = deck;
        // Filter defaults depend on the current game mode, so they are reset on each setup rather
        // than kept from the previous deck.
        MonoSingleton<CardFiltersDataManager>.instance.CardFilters.SetDefaultOptionStates(HUBGameModeController.gameMode);

        if(categorySelector)
        {
            categorySelector.SetDefaultSorting();
        }

        // A new wrapper on every setup; the consumers below are rebound to it, replacing any
        // earlier DataRowDeck.
        dataDeck = new DataRowDeck(deck);
        categorySelector.ResetToDefault(false);
        UpdateSelectedCardCategoryText(categorySelector.CurrentVal);

        deckPanel.SetupWithDeck(dataDeck, true, dragParent);
        collectionDrawer.SetWorkingDeck(dataDeck, dragParent);

        if (ManagerSingleton<OverlayManager>.instance.addCardOverlay)
        {
            ManagerSingleton<OverlayManager>.instance.addCardOverlay.Initialize(dataDeck, deckPanel, collectionDrawer);
        }

        // Category badges are counted from the new deck's stacks so they match the deck just
        // loaded.
        categorySelector.RefreshCategoryCounts(dataDeck.DeckStacks);
        UpdateDeckSize(deck);
        UpdateDeckNameText(deck.deckName);
        Activate();

        if(collectionDrawerExpander)
        {
            collectionDrawerExpander.AutoExpand();
        }

        UpdateDeckValidationButton();
        UpdateDeckHeaderByGameMode(HUBGameModeController.gameMode);

        if (_deckPanelL)
        {
            _deckPanelL.UpdatePanelWithDeckInfo(dataDeck.WorkingDeck);
        }
    }

    /// <summary>
    /// Handles switching between the deck customization UI based on current game mode
    /// </summary>
    /// <param name="gameMode"></param>
    private void UpdateDeckHeaderByGameMode(MatchLogic.GameMode gameMode)
    {
        // Both header variants must be assigned, or neither is toggled; constructed mode shows the
        // expanded header and every other mode shows the standard one.
        if(deckHeaderStandard && deckHeaderExpanded)
        {
            if(gameMode == MatchLogic.GameMode.constructed)
            {
                deckHeaderStandard.SetActive(false);
                deckHeaderExpanded.SetActive(true);
            }
            else
            {
                deckHeaderStandard.SetActive(true);
                deckHeaderExpanded.SetActive(false);
            }
        }
    }

    /// Enables/disables card scrolling on the collection by changing the scroll speed
    public void EnableCollectionScroll(bool isEnabled)
    {
        // Disabling sets the sensitivity to zero instead of turning the component off; enabling
        // restores the value cached in Awake, not any value set since.
        if (collectionScrollRect != null)
        {
            float newSensitivity = collectionScrollSensitivity;
            if (!isEnabled)
            {
                newSensitivity = 0.0f;
            }

            collectionScrollRect.scrollSensitivity = newSensitivity;
        }
    }

    public void UpdateDeckNameText(string newText)
    {
        if (deckNameText)
        {
            deckNameText.text = newText;
        }
    }

    /// <summary>
    /// Returns early when there is no GameManager instance. The two aspect checks are independent,
    /// so if both were true the 3:4 prefab would be applied last while the 4:3 height stayed in
    /// place.
    /// </summary>
    public void SetCardRowPrefabForAspect()
    {
        if (!ManagerSingleton<GameManager>.instance)
        {
            return;
        }
        
        if (scrollerController && cardRowFor43Aspect && ManagerSingleton<GameManager>.instance.Is43AspectRatio())
        {
            scrollerController.SetCardCellViewPrefab(cardRowFor43Aspect);
            scrollerController.SetCellViewHeight(cardRowHeightFor43Aspect);
        }

        if (scrollerController && cardRowFor34Aspect && ManagerSingleton<GameManager>.instance.Is34AspectRatio())
        {
            scrollerController.SetCardCellViewPrefab(cardRowFor34Aspect);
        }
    }

    private void UpdateDeckSize(DeckInfo deck)
    {
        deckCountDisplay.UpdateCount(deck, ManagerSingleton<DeckValidationManager>.instance.CurrentFormat);
    }

    /// <summary>
    /// Stores the name exactly as given, without the trimming that OnDeckNameSubmitted applies, and
    /// leaves deckNameText unchanged.
    /// </summary>
    public void SetDeckName(string name)
    {
        deck.deckName = name;
        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(deck);
    }

    public bool CanAddCard(CardDataRow cardData, string currentFormat)
    {
        // False until SetupForDeck has created dataDeck; after that the deck's own rules decide
        // for the given format.
        return dataDeck == null ? false : dataDeck.CanAddCard(cardData, currentFormat);
    }

    /// <summary>
    /// Every activation clears the drawer cache, starts a new auto-save loop and snaps the
    /// drag-select scroller to category 0; IsEditorActive is set last.
    /// </summary>
    public override void OnActivate(HUBGroupController prevGroup)
    {
        base.OnActivate(prevGroup);
        collectionDrawer.ClearInternalCache();
        autoSaveCo = StartCoroutine(UpdateAutoSave());
        deckCustomizationDisplay.SetupForDeck(deck);

        if (dragSelectScrollRect)
        {
            dragSelectScrollRect.SetCategoryInstantly(0);
        }

        IsEditorActive = true;
    }

    /// <summary>
    /// Closes whichever landscape sort or filter overlay is open, so neither stays visible after
    /// deactivation.
    /// </summary>
    private void CleanUpFilterAndSort()
    {
        if (landscapeSortingOverlay)
        {
            if (landscapeSortingOverlay.gameObject.activeSelf)
            {
                landscapeSortingOverlay.SetActiveState(false);
            }
        }

        if (landscapeFilterOverlay)
        { 
            if (landscapeFilterOverlay.gameObject.activeSelf)
            {
                landscapeFilterOverlay.SetActiveState(false);
            }
        }
    }
    
    public override void OnDeactivate(HUBGroupController prevGroup)
    {
        base.OnDeactivate(prevGroup);
        CleanUpFilterAndSort();
        // Validity is recomputed before leaving; the null-conditional skips this when no deck has
        // been set up.
        dataDeck?.UpdateWorkingDeckValidity();

        if (ManagerSingleton<GameManager>.instance && GameManager.IsLandscapeAspectRatio())
        {
            // The as-cast gives null unless renameDeckPopup is a LandscapeEditDeckNamePopupGroup,
            // in which case nothing is closed.
            var portraitPopup = renameDeckPopup as LandscapeEditDeckNamePopupGroup;
            if (portraitPopup)
            {
                portraitPopup.Deactivate();
            }
        }

        // The periodic loop is stopped, then one synchronous disk save and one asynchronous
        // service save run, so edits made since the last auto-save tick are kept.
        StopCoroutine(autoSaveCo);
        ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToDisk();
        AsyncWrapper.WrapperAsync(ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToServiceAsync(), "SaveDecksToServiceAsync", "OnDeactivate");
        collectionDrawer.ClearInternalCache();
        IsEditorActive = false;
    }

    /// <summary>
    /// Never ends on its own: with the default of 15 seconds the first save happens 15 seconds
    /// after activation and repeats every 15 seconds until OnDeactivate stops it or the GameObject
    /// is deactivated or destroyed.
    /// </summary>
    private IEnumerator UpdateAutoSave()
    {
        while (true)
        {
            yield return autoSavePeriod;
            ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToDisk();
        }
    }

    /// <summary>
    /// Returns without any signal when the deck's rules reject the card for the current format, so
    /// the caller cannot tell that nothing was added.
    /// </summary>
    public void AddCard(CardDataRow cardRow, bool focusOnAddedCard = false)
    {
        if(!CanAddCard(cardRow, ManagerSingleton<DeckValidationManager>.instance.CurrentFormat))
        {
            return;
        }

        dataDeck.AddCard(cardRow);
        UpdateEditDeckUIAfterChange(cardRow.CardID, focusOnAddedCard);
    }

    /// <summary>
    /// Shared refresh after any deck change. Validity is recomputed first because the header
    /// counts, stack views and validation button read that state. cardId is passed on to the
    /// collection count and deck panel refreshes; callers that pass none use the empty default.
    /// </summary>
    public void UpdateEditDeckUIAfterChange(string cardId = "", bool focusOnAddedCard=false)
    {
        dataDeck.UpdateWorkingDeckValidity();
        
        if (_deckPanelL)
        {
            _deckPanelL.UpdatePanelCardFields(dataDeck.WorkingDeck);
        }
        
        RefreshHeaderDisplay();
        UpdateStackViews(focusOnAddedCard, cardId);
        UpdateDeckHeaderByGameMode(HUBGameModeController.gameMode);
        UpdateDeckValidationButton();
        return;
    }

    /// <summary>
    /// Unlike AddCard, no format check runs before the deck is changed.
    /// </summary>
    public void RemoveCard(CardDataRow cardRow)
    {
        dataDeck.RemoveCard(cardRow);
        UpdateEditDeckUIAfterChange(cardRow.CardID);
    }

    private void UpdateStackViews(bool deckFocusLastAdd = false, string cardId = "")
    {
        collectionDrawer.UpdateCurrCollectionCounts(cardId);
        deckPanel.Refresh(deckFocusLastAdd, cardId);
    }

    private void UpdateDeckValidationButton()
    {
        if (deckValidButton && deckInvalidButton)
        {
            // Uses the validation manager's current format, whereas CanExit validates against the
            // lowercased game mode name.
            bool isValid = dataDeck.IsValid(ManagerSingleton<DeckValidationManager>.instance.CurrentFormat);
            deckValidButton.SetActive(isValid);
            deckInvalidButton.SetActive(!isValid);
        }
    }

    private void RefreshHeaderDisplay()
    {
        categorySelector.RefreshCategoryCounts(dataDeck.DeckStacks);
        UpdateDeckSize(deck);
    }

    #region Settings Buttons

    public void OpenLandscapeDeckOptions()
    {
        if (landscapeDeckOptions)
        {
            landscapeDeckOptions.ShowPopup(deck.deckName);
        }
    }

    /// <summary>
    /// In landscape the rename popup opens directly with OnDeckNameSubmitted as its callback;
    /// otherwise the overlay opens at the end of the frame, and no submit callback is passed from
    /// here.
    /// </summary>
    public void Settings_BeginNameChange()
    {
        if (ManagerSingleton<GameManager>.instance && GameManager.IsLandscapeAspectRatio())
        {
            var portraitPopup = renameDeckPopup as LandscapeEditDeckNamePopupGroup;
            if (portraitPopup)
            {
                portraitPopup.ShowPopup(deck.deckName, OnDeckNameSubmitted);
            }
        }
        else
        {
            StartCoroutine(OpenDeckRenamePopupAfterOneFrame());
        }
    }

    /// <summary>
    /// Whitespace is trimmed, and an empty result leaves the name unchanged: "  Aggro  " becomes
    /// "Aggro", while "   " trims to empty and is ignored.
    /// </summary>
    private void OnDeckNameSubmitted(string newName)
    {
        newName = GetValidDeckName(newName);
        
        if (!string.IsNullOrEmpty(newName))
        {
            deck.deckName = newName;
            ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(deck);
            UpdateDeckNameText(newName);
        }
    }

    /// <summary>
    /// Null or empty input becomes string.Empty; anything else is returned with surrounding
    /// whitespace trimmed.
    /// </summary>
    public static string GetValidDeckName(string newName)
    {
        if (!string.IsNullOrEmpty(newName))
        {
            return newName.Trim();
        }

        return string.Empty;
    }
    
    /// <summary>
    /// Waits for the end of the frame before opening, then fills the field with the current name;
    /// the fill step is skipped when the popup has no RenameDeckOverlay component.
    /// </summary>
    private IEnumerator OpenDeckRenamePopupAfterOneFrame()
    {
        yield return wfeof;
        ManagerSingleton<OverlayManager>.instance.OpenOverlay(renameDeckPopup as OverlayScreenGroup);
        SetRenameOverlayDefaultName(deck.deckName, renameDeckPopup.GetComponent<RenameDeckOverlay>());     
    }

    public void Settings_ExportToClipboard()
    {
        if(exportToClipboard)
        {
            exportToClipboard.BeginExportDeckToClipboard(deck);
        }
    }

    /// <summary>
    /// The coroutine handle works as a guard: further calls are ignored while one is pending, and
    /// the coroutine clears the handle once the popup has opened.
    /// </summary>
    public void Settings_OpenValidateMenu()
    {
        if (deckValidationPopupCo == null)
        {
            deckValidationPopupCo = StartCoroutine(OpenValidationPopupAfterOneFrame());
        }
    }

    private IEnumerator OpenValidationPopupAfterOneFrame()
    {
        yield return wfeof;
        OpenDeckValidationPopupWithMode(DeckValidityDrawer.ValidationMode.Test);
        deckValidationPopupCo = null;
    }

    /// <summary>
    /// Validation is recomputed from the working deck on every open. The exit action is set only
    /// when one is given, so a call without it leaves whatever exit action the popup already holds.
    /// </summary>
    public void OpenDeckValidationPopupWithMode(DeckValidityDrawer.ValidationMode validationMode, UnityAction onConfirmAction = null)
    {
        if (deckValidPopup)
        {
            deckValidPopup.InitializeValidityDrawer(GetErrorPackage(DataDeck.WorkingDeck, HUBGameModeController.gameMode), validationMode);
            
            if (onConfirmAction != null)
            {
                deckValidPopup.SetOnExitAction(onConfirmAction);
            }

            ManagerSingleton<OverlayManager>.instance.OpenOverlay(deckValidPopup);
        }
    }

    private DeckValidationService.DeckValidPackage GetErrorPackage(DeckInfo workingDeck, MatchLogic.GameMode curGameMode)
    {
        DeckValidationService.DeckValidPackage errorPackage;
        // The format string is the game mode's name in lower case, so GameMode.constructed becomes
        // "constructed".
        DeckValidationUtils.ValidateDeck(workingDeck, curGameMode.ToString().ToLower(), out errorPackage);
        return errorPackage;
    }

    public void OpenDeckValidationPopup()
    {
        OpenDeckValidationPopupWithMode(DeckValidityDrawer.ValidationMode.Test);
    }

    /// <summary>
    /// Closes every open overlay, then hands the deck to the customizer.
    /// </summary>
    public void Settings_OpenCustomizationWindow()
    {
        ManagerSingleton<OverlayManager>.instance.CloseAllOverlays();
        deckCustomizer.SetupForDeck(deck);
    }

    public void Settings_TestDeck()
    {
        mainMenu.deckSelectController.Settings_TestDeck();
    }

    /// <summary>
    /// The active deck cannot be deleted and only gets a message. Otherwise, on confirmation the
    /// screen navigates back with the override set so CanExit does not block an invalid deck, then
    /// the deck is deleted and the deck select screen resets its default selection; cancelling does
    /// nothing.
    /// </summary>
    public void Settings_DeleteDeck()
    {
        var portraitModal = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(GameManager.IsLandscapeAspectRatio() ? ScreenOrientation.Landscape : ScreenOrientation.Portrait);
        if (HUBDeckSelectController.IsActiveDeck(deck))
        {
            portraitModal.SetupSimpleMessage("ui_delete_deck", "ui_cant_delete_active");
            return;
        }

        portraitModal.ConfirmDestructiveAction(() =>
        {
            // The flag is cleared right after the navigation call, so the bypass covers only this
            // one exit.
            navigateOverrideEnabled = true;
            mainMenu.navigation.GoToPreviousScreen();
            navigateOverrideEnabled = false;
            mainMenu.deckSelectController.DeleteDeck(deck);
            mainMenu.deckSelectController.SetDeckManagerDefaultSelection();
        }, () => { },
        "ui_delete_deck", "ui_delete_deck_confirmation", new object[] { deck.deckName },
        "ui_delete", "global_cancel");
    }

    /// <summary>
    /// Opening either landscape overlay hides the other, so these toggles show at most one of sort
    /// and filter at a time.
    /// </summary>
    public void ToggleLandscapeSortingOverlay()
    {
        if (landscapeSortingOverlay)
        {
            if (!landscapeSortingOverlay.gameObject.activeSelf)
            {
                landscapeSortingOverlay.Show();

                if (landscapeFilterOverlay && landscapeFilterOverlay.gameObject.activeSelf)
                {
                    landscapeFilterOverlay.Hide();
                }
            }
            else
            {
                landscapeSortingOverlay.Hide();
            }
        }
    }

    public void ToggleLandscapeFilterOverlay()
    {
        if(landscapeFilterOverlay)
        {
            if (!landscapeFilterOverlay.gameObject.activeSelf)
            {
                landscapeFilterOverlay.Show();

                if (landscapeSortingOverlay && landscapeSortingOverlay.gameObject.activeSelf)
                {
                    landscapeSortingOverlay.Hide();
                }
            }
            else
            {
                landscapeFilterOverlay.Hide();
            }
        }
    }

    /// <summary>
    /// True collapses the collection drawer so the full deck shows, and false expands it;
    /// collectionDrawerExpander must be assigned because it is used without a null check.
    /// </summary>
    public void TogglePortraitFullDeckView(bool bToggle)
    {
        // scroll fully to deck / collection
        if(bToggle)
        {
            // hide
            GetDrawerExpander().AutoHide();
        }
        else
        {
            // show
            GetDrawerExpander().AutoExpand();
        }
    }


    #endregion

    /// <summary>
    /// Returns true at once while the override flag is set or FTUE is running. An invalid deck
    /// blocks navigation and opens the validation popup in Exit mode; confirming it reruns the
    /// blocked navigation with the override set, so this check passes on that second call.
    /// </summary>
    public override bool CanExit(MainMenuNavigation navigation, System.Action navigationAction)
    {
        if (navigateOverrideEnabled || ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            return true;
        }

        if (!dataDeck.IsValid(HUBGameModeController.gameMode.ToString().ToLower()))
        {
            OpenDeckValidationPopupWithMode(DeckValidityDrawer.ValidationMode.Exit, () =>
            {
                navigateOverrideEnabled = true;
                navigationAction?.Invoke();
                navigateOverrideEnabled = false;
            });
            return false;
        }

        return true;
    }
    public AutomaticVerticalExpander GetDrawerExpander()
    {
        return collectionDrawerExpander;
    }

    /// <summary>
    /// Updates the Rename Deck overlay with the current deck name so the player can always see the current name instead of a blank field 
    /// </summary>
    /// <param name="deckName">Use current deckname, as this is what will be Exit if the player exits out</param>
    /// <param name="renameDeckOverlay">Pass in the Rename Deck overlay</param>
    public static void SetRenameOverlayDefaultName(string deckName, RenameDeckOverlay renameDeckOverlay = null)
    {
        // Does nothing when no overlay is passed or it has been destroyed.
        if (renameDeckOverlay)
        {
            renameDeckOverlay.SetRenameFieldDefault(deckName);
        }
    }
}

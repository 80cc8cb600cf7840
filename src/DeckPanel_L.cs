/*
 * Shows one deck's details in a panel and routes the panel's buttons to deck actions. Callers push
 * a deck and its list entry through UpdatePanel. That call refreshes the title, set-active button
 * state, favorite toggle, customizations, card count, invalid markers and the card list held by
 * the required ModifiedDeckPanel, and it skips the refresh when the same pair is already shown
 * unless forced. The remembered currentSelection and currentEntry are the state the button
 * handlers act on, and OnEnable/OnDisable attach and detach those handlers. Renaming runs through
 * either a landscape popup callback or a portrait overlay, both ending in DeckNameStringSubmitted.
 */
using System;
using System.Collections;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using Rainier.Deck;
using Rainier.Deck.DeckValidation;
using SharedLogicUtils.DataManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A panel that displays information and customizations for a deck. It will not determintate the deck information itself, outside code will determine 
/// where the information will come from.
/// </summary>
[RequireComponent(typeof(ModifiedDeckPanel))]
public class DeckPanel_L : MonoBehaviour
{
    
    [Header("External References")]
    
    //Used for referencing external panels/controllers to perform actions dependent on the panel's state
    public HUBEditDeckController deckEditor;
    public HUBDeckSelectController deckSelectController;
    public DeckSelectSettings deckSelectSettings;
    
    //End External References
    
    //Other references to display in 'UpdatePanel'
    public TextMeshProUGUI deckTitleText;
    public GameObject expandedInvalidIndicator;
    public GameObject standardInvalidIndicator;
    public VerticalLayoutGroup verticalLayout;
    
    //Button Bar
    public Button editDeckButton;
    
    public SetActiveDeckButtonParts setActiveDeckButtonParts;
    public SilencableToggle favoriteToggle;
    public TMP_InputField deckTitleInputField;
    public Button deleteDeckButton;
    public Button duplicateDeckButton;
    public Button editDeckNameButton;
    public Button exportDeckButton;
    public Button testDeckButton;
    //End Button Bar
    
    //Deck Info Components
    public DeckCustomizationTrio deckCustomizations;
    public LocText deckCountText;
    public HUBGroupController editDeckNamePopup; //UI used to control setting the deck's name.

    /// <summary>
    /// The deck last shown by UpdatePanelWithDeckInfo. It is null until then, and most action
    /// handlers do nothing while it is null.
    /// </summary>
    private SharedSDKUtils.DeckInfo currentSelection;
    /// <summary>
    /// Holds the entry from UpdateCurrentEntry only when that entry is a
    /// FavoritableDeckSelectEntry; otherwise it is null, and the favorite toggle has no effect.
    /// </summary>
    private FavoritableDeckSelectEntry currentEntry;
    /// <summary>
    /// Fetched on each enable from the component that RequireComponent guarantees. SetupDeckCards
    /// skips the card list while it is unset.
    /// </summary>
    private ModifiedDeckPanel modDeckPanel;

    private Coroutine setupCardsCoroutine;

    private EventSystem curEventSystem;
    private static WaitForEndOfFrame wfeof = new WaitForEndOfFrame(); //used to prevent allocations.
    /// <summary>
    /// Set through SetActiveForStandardAndExpanded. When it is true, SetActiveDeckButtonActions
    /// passes default(GameMode) instead of the current hub mode.
    /// </summary>
    private bool setActiveForStandardAndExpanded;

    #region Reference Check

    /// <summary>
    /// Uses Unity's overloaded truth test, so it returns false for a reference that is unassigned
    /// or destroyed, and callers then skip that step.
    /// </summary>
    private static bool DebugInspectorReference<T>(T reference, string msg) where T : UnityEngine.Object
    {
        if (!reference)
        {
            return false;
        }

        return true;
    }

    #endregion
    
    
    #region Enable/Disable
    
    /// <summary>
    /// Detaches the listeners that OnEnable adds, so that a later enable does not register them a
    /// second time.
    /// </summary>
    private void OnDisable()
    {
        if (editDeckButton)
        {
            editDeckButton.onClick.RemoveListener(DeckEditButtonActions);
        }
      
        
        //Bottom Bar
        if (favoriteToggle) favoriteToggle.onToggleChangedEvent.RemoveListener(FavoriteToggleChangedActions);
        if (deleteDeckButton) deleteDeckButton.onClick.RemoveListener(DeleteDeckButtonActions);
        if (duplicateDeckButton) duplicateDeckButton.onClick.RemoveListener(DuplicateDeckButtonActions);
        if (editDeckNameButton) editDeckNameButton.onClick.RemoveListener(EditDeckNameButtonActions);
        if (exportDeckButton) exportDeckButton.onClick.RemoveListener(ExportDeckButtonActions);
        if (testDeckButton) testDeckButton.onClick.RemoveListener(TestDeckButtonActions);
    }

    private void OnEnable()
    {
        modDeckPanel = GetComponent<ModifiedDeckPanel>();
        
        if (editDeckButton) editDeckButton.onClick.AddListener(DeckEditButtonActions);
        if (favoriteToggle) favoriteToggle.onToggleChangedEvent.AddListener(FavoriteToggleChangedActions);
        
       
        //Bottom Bar
        if (setActiveDeckButtonParts) setActiveDeckButtonParts.SetButtonActions(SetActiveDeckButtonActions);
        if (deleteDeckButton) deleteDeckButton.onClick.AddListener(DeleteDeckButtonActions);
        if (duplicateDeckButton) duplicateDeckButton.onClick.AddListener(DuplicateDeckButtonActions);
        if (editDeckNameButton) editDeckNameButton.onClick.AddListener(EditDeckNameButtonActions);
        if (testDeckButton) testDeckButton.onClick.AddListener(TestDeckButtonActions);
        if (exportDeckButton) exportDeckButton.onClick.AddListener(ExportDeckButtonActions);

        // Stored for DuplicateDeckButtonActions, which clears the UI selection through it.
        // EventSystem.current has to exist when the panel enables, or this line throws.
        curEventSystem = EventSystem.current.GetComponent<EventSystem>();
    }
    
    #endregion
    
    
    #region - Public Methods
    
        public void UpdateCurrentEntry(DeckSelectEntry entry)
        {
            currentEntry = entry as FavoritableDeckSelectEntry;
        }
        
        /// <summary>
        /// Passes the mode on to the set-active button parts when they are assigned.
        /// </summary>
        public void UpdatePanelGameMode(MatchLogic.GameMode gameMode)
        {
            if (DebugInspectorReference(setActiveDeckButtonParts, "setActiveDeckButtonParts"))
            {
                setActiveDeckButtonParts.SetGameMode(gameMode);
            }
        }

        /// <summary>
        /// Refreshes every display element for selection and then records it as currentSelection.
        /// Its members are read without null checks, so callers must pass a non-null deck, as
        /// UpdatePanel ensures.
        /// </summary>
        public void UpdatePanelWithDeckInfo(SharedSDKUtils.DeckInfo selection)
        {
            if (DebugInspectorReference(deckTitleText, "deckTitleText"))
            {
                deckTitleText.text = selection.deckName;
            }
            
            if (setActiveDeckButtonParts && DebugInspectorReference(deckSelectController, "deckSelectController"))
            {
                // While the FTUE runs, every deck counts as valid, so the button is never INVALID
                // then.
                bool isValid = selection.IsValid(HUBGameModeController.gameMode) || ManagerSingleton<FTUEManager>.instance.runFTUE;
                bool alreadyActive = HUBDeckSelectController.IsActiveDeckForMode(HUBGameModeController.gameMode, selection);

                // Valid and not yet active gives ENABLED. Valid and already active gives DISABLED.
                // Any invalid deck gives INVALID, whether it is active or not.
                if (!alreadyActive && isValid)
                {
                    setActiveDeckButtonParts.SetState(SetActiveDeckButtonParts.ButtonState.ENABLED);
                }
                else if (alreadyActive && isValid)
                {
                    setActiveDeckButtonParts.SetState(SetActiveDeckButtonParts.ButtonState.DISABLED);
                }
                else
                {
                    setActiveDeckButtonParts.SetState(SetActiveDeckButtonParts.ButtonState.INVALID);
                }
            }

            if (deckTitleInputField) deckTitleInputField.text = selection.deckName;
            if (deckCustomizations) deckCustomizations.SetupForDeck(selection);
            // The toggle shows the deck's starred flag for the current hub mode only.
            if (favoriteToggle) favoriteToggle.SetState_Silent(selection.IsStarred(HUBGameModeController.gameMode));

            UpdatePanelCardFields(selection);
            
            currentSelection = selection;
        }


        /// <summary>
        /// Card count and invalid markers come from the deck itself. Each mode's marker is computed
        /// on its own, whatever mode is current, so a deck can show invalid for Expanded only.
        /// </summary>
        public void UpdatePanelCardFields(SharedSDKUtils.DeckInfo selection)
        {
            if (deckCountText)
            {
                // The localized pattern gets the deck's size and the size the manager's current
                // format requires; a 28-card deck in a format needing 30 fills it with 28 and 30.
                deckCountText.SetTextByIDFormat(
                    deckCountText.startResourceId,
                    selection.size,
                    DeckValidationUtils.GetDeckSizeForFormat(ManagerSingleton<DeckValidationManager>.instance.CurrentFormat)
                );
            }

            if (DebugInspectorReference(standardInvalidIndicator, "standardInvalidIndicator"))
            {
              standardInvalidIndicator.SetActive(!selection.IsValid(MatchLogic.GameMode.Standard));
            }

            if (DebugInspectorReference(expandedInvalidIndicator, "expandedValidIndicator"))
            {
              expandedInvalidIndicator.SetActive(!selection.IsValid(MatchLogic.GameMode.Expanded));
            }

            SetupDeckCards(selection);
        }

        /// <summary>
        /// Entry point for callers. It ignores a null deck or entry, and it ignores a repeat of the
        /// shown deck and entry unless forceUpdate is true.
        /// </summary>
        public void UpdatePanel(SharedSDKUtils.DeckInfo selection, DeckSelectEntry entry, bool forceUpdate = false)
        {
            if (DoNotUpdatePanel(selection, entry, forceUpdate))
            {
                return;
            }

            // The entry is stored before the display refresh, so FavoriteToggleChangedActions
            // targets the new entry.
            UpdateCurrentEntry(entry);
            UpdatePanelWithDeckInfo(selection);
        }

        private bool DoNotUpdatePanel(SharedSDKUtils.DeckInfo selection, DeckSelectEntry entry, bool forceUpdate)
        {
            return selection == null || entry == null || (selection == currentSelection && entry == currentEntry && !forceUpdate);
        }

        /// <summary>
        /// Returns true while setupCardsCoroutine holds no coroutine.
        /// </summary>
        public bool CanUpdatePanel()
        {
            return setupCardsCoroutine == null;
        }

        public SharedSDKUtils.DeckInfo GetCurrentSelection()
        {
            return currentSelection;
        }

        /// <summary>
        /// Needs both verticalLayout and modDeckPanel. It builds card rows from a DataRowDeck
        /// wrapper, then forces an immediate layout rebuild so the vertical group is sized for the
        /// new rows in this frame.
        /// </summary>
        private void SetupDeckCards(SharedSDKUtils.DeckInfo selection)
        {
            if (verticalLayout && modDeckPanel)
            {
                modDeckPanel.SetupWithDeck(new DataRowDeck(selection), false);
                LayoutRebuilder.ForceRebuildLayoutImmediate(verticalLayout.transform as RectTransform);
            }
        }

    #endregion
    
    #region Actions

        /// <summary>
        /// Open the edit deck screen with the current deck selected.
        /// </summary>
        public void DeckEditButtonActions()
        {
            if (currentSelection != null)
            {
                // The aspect-specific row prefab is set before SetupForDeck builds the editor for
                // the deck.
                if (deckEditor) deckEditor.SetCardRowPrefabForAspect();
                if (DebugInspectorReference(deckEditor, "deckEditor"))
                {
                    deckEditor.SetupForDeck(currentSelection);
                }
            }
        }
        
        public void SetActiveDeckButtonActions()
        {
            // Needs a shown deck, the controller and the button parts; otherwise the click does
            // nothing.
            if (currentSelection != null && DebugInspectorReference(deckSelectController, "deckSelectController") && DebugInspectorReference(setActiveDeckButtonParts, "setActiveDeckButton"))
            {
                // The button is disabled before the request. On success it moves to DISABLED and
                // the deck manager is left; a failed result changes nothing here.
                setActiveDeckButtonParts.DisableButton();
                deckSelectController.SetCurrentActiveDeck(
                    currentSelection,
                    setActiveForStandardAndExpanded ? default(MatchLogic.GameMode) : HUBGameModeController.gameMode,  // If the toggle is checked, override the game mode to set active for both Standard and Expanded
                    (successful) => {
                        if (successful) {
                            setActiveDeckButtonParts.SetState(SetActiveDeckButtonParts.ButtonState.DISABLED);
                            deckSelectController.LeaveDeckManager(); // Perform sync after setting deck as active
                        }
                    }
                );
            }
        }

        public void SetActiveForStandardAndExpanded(bool state)
        {
            setActiveForStandardAndExpanded = state;
        }

        public void DeleteDeckButtonActions()
        {
            if (currentSelection != null && DebugInspectorReference(deckSelectController, "deckSelectController"))
            {
                ModalDrawerBuilder builder =
                    ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(GameManager
                        .IsLandscapeAspectRatio()
                        ? ScreenOrientation.LandscapeLeft
                        : ScreenOrientation.Portrait);

                // The active deck cannot be deleted. It gets an information message instead of a
                // confirmation dialog.
                if (HUBDeckSelectController.IsActiveDeck(currentSelection))
                {
                    builder.SetupSimpleMessage("ui_delete_deck", "ui_cant_delete_active");
                }
                else
                {
                    // Direct the player to delete the deck!
                    object[] args = {currentSelection.deckName};
                    // The deck name is the format argument for the confirmation text. Confirm
                    // deletes and then resets the manager to its default selection, and cancel
                    // does nothing.
                    builder.ConfirmDestructiveAction(
                        () =>
                        {
                            // The lambda reads currentSelection when it is confirmed, not when the
                            // dialog opened.
                            deckSelectController.DeleteDeck(currentSelection);
                            deckSelectController.SetDeckManagerDefaultSelection();
                        },
                        () => { }
                        , "ui_delete_deck", "ui_delete_deck_confirmation", args, "ui_delete", "global_cancel");

                }
            }
        }


        public void DuplicateDeckButtonActions()
        {
            if (currentSelection != null && DebugInspectorReference(deckSelectController, "deckSelectController"))
            {
                // The copy gets a name the controller derives from the original's name, and the
                // controller adds it and opens it in the editor.
                SharedSDKUtils.DeckInfo newDeck = SharedSDKUtils.DeckInfo.Copy(currentSelection);
                newDeck.deckName = deckSelectController.CreateNameForDuplicatedDeck(currentSelection.deckName);
                deckSelectController.AddDeckAndOpenEditor(newDeck);
            }

            // Runs even when no deck was copied.
            curEventSystem.SetSelectedGameObject(null);
        }
    
        public void OpenCustomizationButtonActions()
        {
            if (currentSelection != null)
            {
                deckSelectController.OpenCustomizationScreenForDeck(currentSelection);
            }
        }

        /// <summary>
        /// Forwards the new toggle state to the list entry. Nothing happens without both a shown
        /// deck and a favoritable entry.
        /// </summary>
        void FavoriteToggleChangedActions(bool toggleState)
        {
            if (currentSelection != null && currentEntry)
            {
                currentEntry.FavoriteToggleChanged(toggleState);
            }
        }

        public void EditDeckNameButtonActions()
        {
            if (currentSelection != null && editDeckNamePopup)
            {
                // Landscape needs the GameManager instance to exist; without it, the portrait path
                // runs even on a wide screen.
                if (ManagerSingleton<GameManager>.instance && GameManager.IsLandscapeAspectRatio())
                {
                    //Let the popup know that we want to rename the deck this poppup is displaying. (Currently only for landscape)                  
                    LandscapeEditDeckNamePopupGroup overlay = editDeckNamePopup as LandscapeEditDeckNamePopupGroup;
                    
                    // A popup group of any other type shows nothing in landscape.
                    if (overlay)
                    {
                        // The popup's submit calls DeckNameStringSubmitted with the entered name.
                        overlay.ShowPopup(currentSelection.deckName, DeckNameStringSubmitted);
                    }
                }
                else
                {
                    //wait one frame so the deck panel has a chance to udpate before displaying the deck name edit popup in portrait mode.
                    StartCoroutine(WaitUntilNextFrameToOpenEditDeckNamePopup());
                }
            }
        }

        /// <summary>
        /// Yields the shared end-of-frame wait, then opens the group as an overlay and seeds its
        /// RenameDeckOverlay with the current deck name.
        /// </summary>
        private IEnumerator WaitUntilNextFrameToOpenEditDeckNamePopup()
        {
            yield return wfeof;
            ManagerSingleton<OverlayManager>.instance.OpenOverlay(editDeckNamePopup as OverlayScreenGroup);
            HUBEditDeckController.SetRenameOverlayDefaultName(currentSelection.deckName,
                editDeckNamePopup.GetComponent<RenameDeckOverlay>());
        }

        /// <summary>
        /// Null or empty names are ignored. Otherwise it renames the shown deck object in place,
        /// writes it to the player inventory, and then updates the title, the editor's name text
        /// and the controller's list and selection.
        /// </summary>
        private void DeckNameStringSubmitted(string newDeckName)
        {
            //Called from an outside popup when the submit button is hit.
            if ((currentSelection != null) && (!string.IsNullOrEmpty(newDeckName)))
            {
                currentSelection.deckName = newDeckName;
                ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(currentSelection);

                if (DebugInspectorReference(deckTitleText, "deckTitleText"))
                {
                    deckTitleText.text = newDeckName;
                }

                if (DebugInspectorReference(deckEditor, "deckEditor"))
                {
                    deckEditor.UpdateDeckNameText(newDeckName);
                }

                if (DebugInspectorReference(deckSelectController, "deckSelectController"))
                {
                  deckSelectController.RefreshCurrentList();
                  deckSelectController.UpdateCurrentSelection(false);
                }
            }
        }
        
        /// <summary>
        /// Close the overlay and update the deck name. Only used if you are in portrait mode.
        /// </summary>
        public void PortraitEditDeckNamePopupConfirm()
        {
            // The overlay closes first. The name is then read from deckTitleInputField and
            // validated, and an empty validated name leaves the deck unchanged.
            ManagerSingleton<OverlayManager>.instance.CloseOverlay();

            if (deckTitleInputField)
            {
                string deckNameValidated = HUBEditDeckController.GetValidDeckName(deckTitleInputField.text);
                if (!string.IsNullOrEmpty(deckNameValidated))
                {
                    DeckNameStringSubmitted(deckNameValidated);
                }
            }
        }

        /// <summary>
        /// Export goes through deckSelectSettings and does not look at currentSelection.
        /// </summary>
        public void ExportDeckButtonActions()
        {
            if (deckSelectSettings) deckSelectSettings.Export();
        }
        
        public void TestDeckButtonActions()
        {
            // Testing needs a shown deck, but the controller call itself takes no deck.
            if (currentSelection != null)
            {
                deckSelectController.Settings_TestDeck();
            }
        }

        /// <summary>
        /// Only a landscape popup of type LandscapeEditDeckNamePopupGroup is closed. In portrait,
        /// or with any other group type, nothing happens.
        /// </summary>
        public void HideDeckRenamePopup()
        {
            if (editDeckNamePopup && editDeckNamePopup.isActiveAndEnabled && GameManager.IsLandscapeAspectRatio())
            {
                if (editDeckNamePopup is LandscapeEditDeckNamePopupGroup overlay)
                {
                    overlay.Deactivate();
                }
            }
        }
        
    #endregion
    
}

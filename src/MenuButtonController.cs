/*
 * Drives first-time-user guidance focus on menu screens. Each controller keeps a list of
 * MenuElement slots, and its constructor orders that list by an enum so a slot's index equals the
 * enum value. Focus(int) does four things in order: it returns the previously focused element,
 * raises the overlay or popup blocker on the main menu controller, wraps the target in a
 * FocusedElement stored in previousElement, and places a guidance pointer on it. Unfocus returns
 * that element, lowers the matching blocker and disables pointers. Subclasses override Focus for
 * targets that need setup first: they wait for overlays or drawer animations in coroutines run on
 * AnywhereCoroutine, scroll a list to a card or deck, or switch off layout groups that their
 * Unfocus turns back on. previousElement is the one piece of state every focus path shares, and
 * each path clears it before storing a new one.
 */
using _Rainier._Core.Scripts.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MenuButtonController : MonoBehaviour
{
    /// <summary>
    /// One focusable slot. tag records the enum name the slot was created for. element and children
    /// are handed together to FocusedElement. isPopup selects the popup blocker over the normal
    /// overlay blocker, and isOverlay is passed along to both the blocker and the pointer.
    /// </summary>
    [Serializable]
    public class MenuElement
    {
        [HideInInspector]
        public string tag;

        public Selectable element;
        public List<Selectable> children = new List<Selectable>();
        public bool isOverlay;
        public bool isPopup;

        public MenuElement(string tag, Selectable element = null)
        {
            this.tag = tag;
            this.element = element;
        }
    }

    /// <summary>
    /// Subclass constructors append one slot per enum name in declaration order, so
    /// elements[(int)SomeEnum.X] is the slot for X. Focus(int), InteractableElements,
    /// EnabledElements and GetDrawer all index the list directly, so reordering it breaks that
    /// mapping.
    /// </summary>
    public List<MenuElement> elements = new List<MenuElement>();
    /// <summary>
    /// The element currently under guidance, or null. ClearPrevious and Unfocus call ReturnElement
    /// on it before dropping it. Any code that stores a new value should call one of them first so
    /// the old element is returned.
    /// </summary>
    public FocusedElement previousElement { get; protected set; }

    /// <summary>
    /// A single cached 0.1-second wait object, so coroutines can yield on it repeatedly without
    /// allocating a new one each time.
    /// </summary>
    protected WaitForSeconds waitTick = new WaitForSeconds(0.1f);

    protected bool bypass;

    /// <summary>
    /// Indices refer to positions in elements. The "on" list is applied first, so an index that
    /// appears in both lists ends up non-interactable. An index outside the list makes the List
    /// indexer throw, and a slot with no Selectable assigned throws a null reference.
    /// </summary>
    public void InteractableElements(List<int> onElements, List<int> offElements)
    {
        foreach(int onIndex in onElements)
        {
            elements[onIndex].element.interactable = true;
        }
        foreach(int offIndex in offElements)
        {
            elements[offIndex].element.interactable = false;
        }
    }

    /// <summary>
    /// Same index rules as InteractableElements, but this toggles the component's enabled flag
    /// rather than its interactable flag. A disabled component is both unclickable and switched off
    /// as a behaviour.
    /// </summary>
    public void EnabledElements(List<int> onElements, List<int> offElements)
    {
        foreach (int onIndex in onElements)
        {
            elements[onIndex].element.enabled = true;
        }
        foreach (int offIndex in offElements)
        {
            elements[offIndex].element.enabled = false;
        }
    }

    //Focus does a check to clear previous established focus, and sets the pointer depending on which element we want to go to
    public virtual void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {

        MenuElement element = elements[elementPos];
        // This has to run before previousElement is replaced. ClearPrevious returns and nulls
        // whatever is stored, so with the two steps reversed the element just focused would be
        // returned immediately.
        ShowBlockerClearPrevious(element.isPopup, element.isOverlay);

        // The slot's own isOverlay and isPopup flags are stored on the FocusedElement. Unfocus
        // later reads them back to decide which blocker to lower.
        previousElement = new FocusedElement(element.element, element.children, this, element.isOverlay, element.isPopup, focusOnly);

        ShowGuidanceImage(guidanceImage, previousElement);
    }

    /// <summary>
    /// Focuses an arbitrary transform rather than a slot. Both flags default to false here, so the
    /// blocker is raised as ToggleOverlay(true, false) and the pointer is placed as non-overlay and
    /// non-popup.
    /// </summary>
    protected void Focus(Transform elementTransform, FTUEGuidanceImage guidanceImage)
    {
        ShowBlockerClearPrevious();

        previousElement = new FocusedElement(elementTransform, this);

        ShowGuidanceImage(guidanceImage, previousElement);
    }

    /// <summary>
    /// Delegate for other focus systems
    /// </summary>
    /// <param name="element"></param>
    /// <param name="guidanceImage"></param>
    /// <param name="isOverlay"></param>
    /// <param name="isPopup"></param>
    /// <param name="focusOnly"></param>
    protected void Focus(Selectable element, FTUEGuidanceImage guidanceImage, bool isOverlay = false, bool isPopup = false, bool focusOnly = false)
    {
        ShowBlockerClearPrevious(isPopup, isOverlay);

        // Named arguments let this overload pass only the element and this controller, with no
        // children list.
        previousElement = new FocusedElement(element, this, isOverlay: isOverlay, isPopup: isPopup, focusOnly: focusOnly);

        ShowGuidanceImage(guidanceImage, previousElement);
    }

    /// <summary>
    /// Clears the previous element unless the intent is to stay on the same element (e.g. Click to Dismiss overlay)
    /// </summary>
    protected void ShowBlockerClearPrevious(bool isPopup = false, bool isOverlay = false)
    {
        // The old focus is released and pointers are disabled before the new blocker goes up, so
        // one blocker and one pointer state describe the new target.
        ClearPrevious();

        if(isPopup)
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.TogglePopupOverlay(true); //Popups can be shown on top of overlays, but not created by a pointer, so this can exist and lose track of overlay block necessity
        }
        else
        {
            // Non-popup targets use the normal blocker, with isOverlay forwarded so the main menu
            // controller can distinguish overlay targets.
            ManagerSingleton<RainierManager>.instance._mainMenuController.ToggleOverlay(true, isOverlay);
        }
    }

    /// <summary>
    /// Clears the reference to the previous element, useful when escaping a menu
    /// </summary>
    protected void ClearPrevious()
    {
        // Nothing needs returning on the first focus, but the pointers are still disabled below
        // whether or not anything was held.
        if (previousElement != null)
        {
            //always return the element to engage previous effects
            previousElement.ReturnElement();

            previousElement = null;
        }
        ManagerSingleton<RainierManager>.instance._mainMenuController.DisablePointers();
    }

    /// <summary>
    /// The argument is ignored. This overload and the bool one let Unfocus be wired to callbacks
    /// that deliver a string or a bool.
    /// </summary>
    public void Unfocus(string result)
    {
        Unfocus();
    }

    public void Unfocus(bool choice)
    {
        Unfocus();
    }

    public virtual void Unfocus()
    {
        //Unfocus does a check to clear previous established focus, permanently shuts off the blocker keyed on the previous element being used
        bool wasPopup = false;
        bool wasOverlay = false;
        // The flags are copied before previousElement is nulled, because they decide which blocker
        // to lower afterwards. With nothing focused, both stay false and the else branch runs
        // ToggleOverlay(false, false).
        if (previousElement != null)
        {
            wasPopup = previousElement.isPopup;
            wasOverlay = previousElement.isOverlay;

            //always return the element to engage previous effects
            previousElement.ReturnElement();

            previousElement = null;
        }

        //Clear regardless because some exits blanket over a lot, e.g ContentItemGrantingOverlay
        if (wasPopup)
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.TogglePopupOverlay(false);
        }
        else
        {
            // This mirrors ShowBlockerClearPrevious: a popup focus lowers the popup blocker, and
            // anything else lowers the normal overlay with its isOverlay flag.
            ManagerSingleton<RainierManager>.instance._mainMenuController.ToggleOverlay(false, wasOverlay);
        }

        ManagerSingleton<RainierManager>.instance._mainMenuController.DisablePointers();
    }

    protected void ShowGuidanceImage(FTUEGuidanceImage guidanceImage, FocusedElement thisElement)
    {
        // The pointer's position comes from FocusedElement.guidancePos rather than from the
        // Selectable directly, and the element's overlay and popup flags travel with it.
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetPointer(guidanceImage, thisElement.guidancePos, thisElement.isOverlay, thisElement.isPopup);
    }

    /// <summary>
    /// Read-and-reset. A true flag is reported exactly once, and every later call returns false
    /// until bypass is set again.
    /// </summary>
    public bool CheckAndClearBypass()
    {
        bool wasBypassed = bypass;
        bypass = false;
        return wasBypassed;
    }
}

/// <summary>
/// Guidance targets on the play screen. Ranked and Casual need the tab layout group switched off
/// while focused.
/// </summary>
public class PlayScreenButtonController : MenuButtonController
{
    public enum PlayScreenElement
    {
        Play,
        Social,
        Deck,
        Shop,
        ExpansionChallenge,
        Ranked,
        Casual,
        DeckFormat,
        SeasonRank
    }

    /// <summary>
    /// Switched off while Ranked or Casual is focused and switched back on in Unfocus.
    /// </summary>
    [SerializeField] private HorizontalLayoutGroup tabLayout;

    public PlayScreenButtonController()
    {
        // Appends one empty slot per enum name in declaration order. For example, "Play" lands at
        // index 0 and "SeasonRank" at index 8, matching the enum values.
        string[] playScreenElements = Enum.GetNames(typeof(PlayScreenElement));

        foreach (string playScreenElement in playScreenElements)
        {
            elements.Add(new MenuElement(playScreenElement, null));
        }
    }

    //Runs whenever you right click the component, used to manage elements
    [ContextMenu("Update Elements")]
    private void UpdateElements()
    {
        string[] playScreenElements = Enum.GetNames(typeof(PlayScreenElement));
        for (int i = 0; i < playScreenElements.Length; ++i)
        {
            string elementName = playScreenElements[i];

            // Only names with no slot carrying that tag are added, and they go at the end of the
            // list. If SeasonRank were the only missing name it would be appended last, so indices
            // match the enum only when the existing slots were already in enum order.
            int index = elements.FindIndex((menu) => { return menu.tag == elementName; });
            if (index < 0)
            {
                elements.Add(new PlayScreenButtonController.MenuElement(elementName, null));
            }
        }
    }

    public override void Unfocus()
    {
        // Re-enabled before base.Unfocus so the layout is restored even when nothing was focused.
        tabLayout.enabled = true;
        base.Unfocus();
    }

    public override void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        // The index is reinterpreted as a play-screen enum value. For example, 5 is Ranked and 6
        // is Casual, and those two turn off tabLayout before the base focus runs.
        PlayScreenElement testElement = (PlayScreenElement)elementPos;

        if(testElement == PlayScreenElement.Ranked || testElement == PlayScreenElement.Casual)
        {
            tabLayout.enabled = false;
        }

        base.Focus(elementPos, guidanceImage, id, focusOnly, indicator);
    }
}

/// <summary>
/// Guidance targets on the deck select screen. MakeActive and Deck need screen state checked or a
/// list scrolled first.
/// </summary>
public class DeckScreenButtonController : MenuButtonController
{
    public enum DeckScreenElement
    {
        Home,
        Back,
        DeckDrawer,
        MakeActive,
        EditDeck,
        Deck
    }

    /// <summary>
    /// Cached when MakeActive is focused, so the delayed reset can reach the same panel after the
    /// button is clicked.
    /// </summary>
    private DeckPanel_L deckPanel;
    /// <summary>
    /// Easing curve and duration for scrolling the deck list onto the required deck. The defaults
    /// are a linear ramp over 0.25 seconds.
    /// </summary>
    [SerializeField] private AnimationCurve autoScrollCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField] private float autoScrollDuration = 0.25f;

    public DeckScreenButtonController()
    {
        string[] deckScreenElements = Enum.GetNames(typeof(DeckScreenElement));

        foreach (string deckScreenElement in deckScreenElements)
        {
            elements.Add(new MenuElement(deckScreenElement, null));
        }
    }

    public override void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        // Index 3 is DeckScreenElement.MakeActive.
        if (elementPos == 3) //MakeActive
        {
            // Each link of the chain, from manager to deck panel, is tested with Unity's object
            // truth check. If any link is missing, nothing is focused and no blocker is raised.
            if (ManagerSingleton<RainierManager>.instance! 
                && ManagerSingleton<RainierManager>.instance._mainMenuController! 
                && ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController! 
                && ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController.GetDeckPanel()!)
            {
                deckPanel = ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController.GetDeckPanel();

                // If the selected deck is already the active LimitedHex deck, the step is skipped:
                // the play screen is opened directly instead of pointing at MakeActive.
                if (DeckValidationManager.TryGetActiveDeck(MatchLogic.GameMode.LimitedHex, out var activeDeck) && activeDeck.Equals(deckPanel.GetCurrentSelection()))
                {
                    ManagerSingleton<RainierManager>.instance._mainMenuController.OpenPlayScreen();
                    // When the step is skipped this way, the indicator's listener is cleared so it
                    // does not wait for a click on MakeActive that will never come.
                    if (indicator)
                    {
                        indicator.ForceClearListener();
                    }
                }
                else
                {
                    // The indicator argument is not forwarded here. base.Focus falls back to its
                    // default of null.
                    base.Focus(elementPos, guidanceImage, id, focusOnly);

                    //Expand filters to the "standard" counterpart, but expand to "expanded" standard
                    deckPanel.SetActiveForStandardAndExpanded(true);

                    // After MakeActive is clicked, the standard/expanded filter expansion is
                    // undone. This relies on base.Focus having just set previousElement.
                    previousElement.AddButtonListener(() => ResetSetActiveForStandardAndExpanded());
                }
            }
        }
        else if (elementPos == 5) //Deck - The deck we need to select
        {
            // Index 5 is the Deck slot. Focusing it is asynchronous, so the method returns as soon
            // as the coroutine is started.
            AnywhereCoroutine.Instance.StartCoroutine(SmoothFocusDeck(guidanceImage));
            return;
        }
        else
        {
            base.Focus(elementPos, guidanceImage, id, focusOnly);
        }
    }

    private IEnumerator SmoothFocusDeck(FTUEGuidanceImage guidanceImage)
    {
        // The blocker goes up and the old focus is released before scrolling. If no matching deck
        // is found below, the screen stays blocked with pointers disabled.
        ShowBlockerClearPrevious();

        DeckSelectList deckList = ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController.GetDeckList();
        var requiredDeck = ManagerSingleton<FTUEManager>.instance.GetRequiredFTUESetupDeck();
        // Matches the FTUE-required deck to a list entry by deckDefinitionID. When no required
        // deck exists, deckSelect is simply null.
        DeckSelectEntry deckSelect = requiredDeck == null ? null : deckList.ActiveDeckEntries.FirstOrDefault((deck) => { return deck.storedDeck.deckDefinitionID == requiredDeck.deckDefinitionID; });

        if (deckSelect == null)
        {
            yield break;
        }

        // Waits for the scroll to finish so the pointer is placed at the entry's final position,
        // not where it was before scrolling.
        yield return ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController.ScrollRect.SmoothSnapToTarget(deckSelect.GetComponent<RectTransform>(), autoScrollCurve, autoScrollDuration);

        // The Button found inside the entry becomes the target, flagged as neither overlay nor
        // popup.
        previousElement = new FocusedElement(deckSelect.GetComponentInChildren<Button>(), this, false, false);
        ShowGuidanceImage(guidanceImage, previousElement);
    }
    public Button GetDrawer()
    {
        // Reads the DeckDrawer slot, index 2. The cast throws if the Selectable assigned there is
        // not a Button.
        return (Button)elements[(int)DeckScreenElement.DeckDrawer].element;
    }

    private void ResetSetActiveForStandardAndExpanded()
    {
        AnywhereCoroutine.Instance.StartCoroutine(WaitToResetSetActiveForStandardAndExpanded());
    }

    private IEnumerator WaitToResetSetActiveForStandardAndExpanded()
    {
        // Waits one frame before collapsing the filters, so the click that triggered the listener
        // is handled first.
        yield return null;
        if (deckPanel)
        {
            deckPanel.SetActiveForStandardAndExpanded(false);
        }
    }
}

/// <summary>
/// Guidance for the rewards popup. Focus is delayed until the rewards overlay is the current
/// overlay.
/// </summary>
public class RewardsPopupButtonController : MenuButtonController
{
    public enum RewardsPopupElement
    {
        CollectRewards,
    }

    public RewardsPopupButtonController()
    {
        string[] rewardsPopupElements = Enum.GetNames(typeof(RewardsPopupElement));

        foreach (string rewardsPopupElement in rewardsPopupElements)
        {
            elements.Add(new MenuElement(rewardsPopupElement, null));
        }
    }

    public override void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        // Returns at once. The pointer appears only once the coroutine below finds the overlay
        // showing.
        AnywhereCoroutine.Instance.StartCoroutine(WaitForOverlay((RewardsPopupElement)elementPos, guidanceImage));
    }

    private IEnumerator WaitForOverlay(RewardsPopupElement screenElement, FTUEGuidanceImage guidanceImage)
    {
        OverlayManager overlay = ManagerSingleton<OverlayManager>.instance;
        // The target overlay is captured once when the coroutine starts, and the loop below waits
        // for that particular group to become current.
        OverlayScreenGroup rewardsOverlay = overlay.rewardsOverlay.activeOverlay;

        while (overlay.currentOverlay != rewardsOverlay)
        {
            yield return null;
        }

        switch (screenElement)
        {
            case RewardsPopupElement.CollectRewards:
                // Only a single-tier custom view has a known button to point at. With any other
                // view, the coroutine ends without focusing anything.
                if (ManagerSingleton<OverlayManager>.instance.rewardsOverlay.activeCustomView is SingleTierCustomView singleTierCustomView)
                {
                    // Uses the Selectable overload with isOverlay set to true, so both the blocker
                    // and the pointer are treated as overlay.
                    Focus(singleTierCustomView.bottomBtn, guidanceImage, true);
                }
                break;
        }
    }
}

/// <summary>
/// Three generic popup buttons. It only fills the slot list and relies entirely on the base Focus
/// and Unfocus.
/// </summary>
public class PopupButtonController : MenuButtonController
{
    public enum PopupElement
    {
        ButtonA,
        ButtonB,
        ButtonC,
    }

    public PopupButtonController()
    {
        string[] popupElements = Enum.GetNames(typeof(PopupElement));

        foreach (string popupElement in popupElements)
        {
            elements.Add(new MenuElement(popupElement, null));
        }
    }
}

/// <summary>
/// Guidance for the deck editor. Most targets need layout changes, drawer animations, scrolling or
/// card lookups before a pointer can be placed.
/// </summary>
public class DeckEditorScreenButtonController : MenuButtonController
{
    public enum DeckEditorScreenElement
    {
        Home,
        Back,
        DaldedorTab,
        TrainerTab,
        EnergyTab,
        DeckCountTab,
        LibrarySection,
        DeckSection,
        LibraryCard,
        DeckCard,
        AddCard,
        RemoveCard,
        CloseCard,
        CraftOpen,
        CraftAdd,
        CraftRemove,
        CraftConfirm,
        CraftClose,
        OpenableLibraryCard
    }

    [SerializeField] Transform deckSection;
    [SerializeField] Transform librarySection;
    [SerializeField] Transform landscapeDeckCount;
    [SerializeField] CardPurchasePopupParts cardPurchasePopupParts;
    [SerializeField] private HorizontalLayoutGroup landscapeTabGrid;

    //Delegate to just one local variable is cleaner, probably better to untangle the mess with passable variables
    private RainierScreenIndicator _screenIndicator;
    private FTUEGuidanceImage _guidanceImage;

    public DeckEditorScreenButtonController()
    {
        string[] deckEditorScreenElements = Enum.GetNames(typeof(DeckEditorScreenElement));

        foreach (string deckEditorScreenElement in deckEditorScreenElements)
        {
            elements.Add(new MenuElement(deckEditorScreenElement, null));
        }
    }

    //Runs whenever you right click the component, used to manage elements
    [ContextMenu("Update Elements")]
    private void UpdateElements()
    {
        string[] deckEditorScreenElements = Enum.GetNames(typeof(DeckEditorScreenElement));
        for (int i = 0; i < deckEditorScreenElements.Length; ++i)
        {
            string elementName = deckEditorScreenElements[i];

            int index = elements.FindIndex((menu) => { return menu.tag == elementName; });
            if (index < 0)
            {
                elements.Add(new DeckEditorScreenButtonController.MenuElement(elementName, null));
            }
        }
    }

    public CardPurchasePopupParts CardPurchasePopupParts => cardPurchasePopupParts;
    /// <summary>
    /// Holds the click trigger of a card whose clicks were disabled for a landscape drag step, so
    /// Unfocus can turn clicking back on.
    /// </summary>
    private CustomClickTrigger clickTrigger;

    public override void Unfocus()
    {
        // Undoes the ToggleGridLayout(false) from SmoothFocusDeckCard. It runs on every Unfocus
        // whether or not a deck card was focused.
        ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.DeckPanel.ToggleGridLayout(true);
        // Restores clicking on the card and forgets it, so the next Unfocus does not touch it
        // again.
        if(clickTrigger)
        {
            clickTrigger.allowClick = true;
            clickTrigger = null;
        }
        base.Unfocus();
    }

    public override void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        // Cases fall into four groups: plain slots, slots that save after a click, slots needing a
        // layout or landscape change, and sections or cards handled by helpers and coroutines.
        switch ((DeckEditorScreenElement)elementPos)
        {
            case DeckEditorScreenElement.Home:
            case DeckEditorScreenElement.Back:
            case DeckEditorScreenElement.CloseCard:
            case DeckEditorScreenElement.CraftOpen:
            case DeckEditorScreenElement.CraftAdd:
            case DeckEditorScreenElement.CraftRemove:
            case DeckEditorScreenElement.CraftConfirm:
            case DeckEditorScreenElement.CraftClose:
                base.Focus(elementPos, guidanceImage, null, focusOnly, indicator);
                break;
            case DeckEditorScreenElement.AddCard:
            case DeckEditorScreenElement.RemoveCard:
                base.Focus(elementPos, guidanceImage, null, focusOnly, indicator);
                // After Add or Remove is clicked, decks are saved both to disk and to the service.
                previousElement.AddButtonListener(SaveInventory);
                break;
            case DeckEditorScreenElement.DaldedorTab:
            case DeckEditorScreenElement.TrainerTab:
            case DeckEditorScreenElement.EnergyTab:
            {
                // In landscape, the tab grid layout is turned off before focusing so the tab does
                // not move under the pointer.
                if (GameManager.IsLandscapeAspectRatio())
                {
                    landscapeTabGrid.enabled = false;
                }

                base.Focus(elementPos, guidanceImage, null, focusOnly, indicator);
                break;
            }
            case DeckEditorScreenElement.DeckCountTab:
            {
                // In landscape, the deck count is a separate transform outside the slot list, so
                // it is focused by transform instead of by index.
                if (GameManager.IsLandscapeAspectRatio())
                {
                    Focus(landscapeDeckCount, guidanceImage);
                }

                else
                {
                    base.Focus(elementPos, guidanceImage, null, focusOnly, indicator);
                }
                break;
            }
            case DeckEditorScreenElement.LibrarySection:
                AnywhereCoroutine.Instance.StartCoroutine(WaitForLibraryOpen(guidanceImage));
                break;
            case DeckEditorScreenElement.DeckSection:
                // Default filter states are reset to Standard before the library drawer is
                // retracted toward the deck section.
                OverrideDefaultFilters(MatchLogic.GameMode.Standard);
                AnywhereCoroutine.Instance.StartCoroutine(WaitForLibraryClose(guidanceImage));
                break;
            case DeckEditorScreenElement.LibraryCard:
                SmoothFocusLibraryCard(guidanceImage, id, indicator, true);
                break;
            case DeckEditorScreenElement.OpenableLibraryCard:
                SmoothFocusLibraryCard(guidanceImage, id, indicator, false);
                break;
            case DeckEditorScreenElement.DeckCard:
                AnywhereCoroutine.Instance.StartCoroutine(SmoothFocusDeckCard(guidanceImage, id, indicator));
                break;
            default:
                // Any index outside the enum's range ends up here and throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Scroll easing and duration used when snapping the deck panel to a card. The defaults are a
    /// linear ramp over 0.25 seconds.
    /// </summary>
    [SerializeField] private float autoScrollDuration = 0.25f;
    [SerializeField] private AnimationCurve autoScrollCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    private void OverrideDefaultFilters(MatchLogic.GameMode gameMode)
    {
        // Resets the shared card filter singleton's default options to the given game mode.
        MonoSingleton<CardFiltersDataManager>.instance.CardFilters.SetDefaultOptionStates(gameMode);
    }

    private IEnumerator SmoothFocusDeckCard(FTUEGuidanceImage guidanceImage, string id, RainierScreenIndicator indicator)
    {
        bool isLandscape = GameManager.IsLandscapeAspectRatio();
        // The landscape check is taken before anything changes, and the same value later selects
        // the FocusedElement's final flag.
        ShowBlockerClearPrevious();

        ModifiedDeckPanel deckPanel = ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.DeckPanel;
        // The deck grid layout is disabled so the card keeps its position while focused. Unfocus
        // turns it back on.
        deckPanel.ToggleGridLayout(false);

        CardStubParts card = deckPanel.GetCardButton(id);

        // If no card matches the id, the coroutine ends with the blocker up and the grid layout
        // off until the next Unfocus.
        if (card != null)
        {
            if (isLandscape)
            {
                // In landscape the step is a drag rather than a click, so the card's click
                // listeners are removed and its click trigger is blocked. The attached listeners
                // are then refreshed.
                card.CardButton.onClick.RemoveAllListeners();
                clickTrigger = card.GetComponent<CustomClickTrigger>();
                if(clickTrigger)
                {
                    clickTrigger.allowClick = false;
                }
                RefreshableListenerUtility.RefreshAttachedListeners(card.CardButton.gameObject);
                // Dropping the card completes the step: focus is released, decks are saved, and
                // the indicator is unblocked.
                deckPanel.SetFtueDrop(() =>
                {
                    Unfocus();
                    SaveInventory();
                    indicator.Unblock();
                });
            }

            // The pointer is placed only after the scroll has finished.
            yield return deckPanel.ScrollRect.SmoothSnapToTarget(card.GetComponent<RectTransform>(), autoScrollCurve, autoScrollDuration);

            previousElement = new FocusedElement(card.CardButton, this, false, false, false, isLandscape);

            ShowGuidanceImage(guidanceImage, previousElement);
        }
    }

    private void SmoothFocusLibraryCard(FTUEGuidanceImage guidanceImage, string id, RainierScreenIndicator indicator, bool isDraggable)
    {
        ShowBlockerClearPrevious();
        // Stored in fields because the callbacks below receive only the card. A second call made
        // before a callback runs overwrites these values.
        _guidanceImage = guidanceImage;
        _screenIndicator = indicator;

        // Draggable cards get the drag setup in UseLibraryCardStub. Openable cards are only
        // pointed at.
        if(isDraggable)
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.CollectionDrawer.GetCardButton(id, UseLibraryCardStub);
        }
        else
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.CollectionDrawer.GetCardButton(id, UseOpenableLibraryCardStub);
        }
    }

    private void UseLibraryCardStub(CardStubParts card)
    {
        // If the card is not found, no focus is set, and the blocker raised by
        // SmoothFocusLibraryCard remains.
        if(card == null)
        {
            return;
        }

        bool isLandscape = GameManager.IsLandscapeAspectRatio();
        
        // Same landscape drag setup as SmoothFocusDeckCard, but the drop callback is registered on
        // the collection drawer, and the indicator comes from the stored field.
        if(isLandscape)
        {
            card.CardButton.onClick.RemoveAllListeners();
            clickTrigger = card.GetComponent<CustomClickTrigger>();
            if(clickTrigger)
            {
                clickTrigger.allowClick = false;
            }
            RefreshableListenerUtility.RefreshAttachedListeners(card.CardButton.gameObject);
            ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.CollectionDrawer.SetFtueDrop(() =>
            {
                Unfocus();
                SaveInventory();
                _screenIndicator.Unblock();
            });
        }

        // The last flag passes the landscape result, so the FocusedElement differs between drag
        // and click modes.
        previousElement = new FocusedElement(card.CardButton, this, false, false, false, isLandscape);

        ShowGuidanceImage(_guidanceImage, previousElement);
    }

    private void UseOpenableLibraryCardStub(CardStubParts card)
    {
        if(card == null)
        {
            return;
        }

        // Openable cards are always focused in click mode, with every flag false.
        previousElement = new FocusedElement(card.CardButton, this, false, false, false, false);

        ShowGuidanceImage(_guidanceImage, previousElement);
    }

    private IEnumerator WaitForLibraryOpen(FTUEGuidanceImage guidanceImage)
    {
        // Focus is released first so no pointer stays visible while the drawer moves.
        Unfocus();

        AutomaticVerticalExpander libraryDrawer = ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.GetDrawerExpander();
        if (libraryDrawer != null)
        {
            libraryDrawer.AutoExpand();
            // Polls once per frame until the drawer reports OPEN. If the drawer never opens, this
            // waits indefinitely. With no drawer, the section is focused at once.
            while (libraryDrawer.CurrMotionState != AutomaticVerticalExpander.MotionState.OPEN)
            {
                yield return null;
            }
        }

        // The whole library section transform is the target, not a single card.
        Focus(librarySection, guidanceImage);
    }

    private IEnumerator WaitForLibraryClose(FTUEGuidanceImage guidanceImage)
    {
        Unfocus();

        AutomaticVerticalExpander libraryDrawer = ManagerSingleton<RainierManager>.instance._mainMenuController.editDeckController.GetDrawerExpander();
        if (libraryDrawer != null)
        {
            // Mirrors WaitForLibraryOpen: the drawer is retracted, and the coroutine waits for
            // CLOSED before focusing the deck section.
            libraryDrawer.AutoRetract();
            while (libraryDrawer.CurrMotionState != AutomaticVerticalExpander.MotionState.CLOSED)
            {
                yield return null;
            }
        }

        Focus(deckSection, guidanceImage);
    }

    private void SaveInventory()
    {
        // The disk save runs synchronously before the service save is started.
        ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToDisk();
        // The service save is not awaited here. Its task is handed to AsyncWrapper together with
        // the names of the service method and of this method.
        AsyncWrapper.WrapperAsync(ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToServiceAsync(), nameof(PlayerInventoryManager.SaveDecksToServiceAsync), nameof(SaveInventory));
    }
}


/// <summary>
/// Guidance for the item-granting overlay, covering clicking an item, Collect All and Done.
/// </summary>
public class ItemGrantButtonController : MenuButtonController
{
    public enum ItemGrantElement
    {
        ClickItem,
        CollectAll,
        Done
    }

    public ItemGrantButtonController()
    {
        string[] itemGrantElements = Enum.GetNames(typeof(ItemGrantElement));

        foreach (string itemGrantElement in itemGrantElements)
        {
            elements.Add(new MenuElement(itemGrantElement, null));
        }
    }

    public override void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        // Returns immediately. Focus happens in the coroutine once the overlay is showing and the
        // current item is idle.
        AnywhereCoroutine.Instance.StartCoroutine(WaitForOverlay((ItemGrantElement)elementPos, guidanceImage, id, focusOnly, indicator));
    }

    private IEnumerator WaitForOverlay(ItemGrantElement screenElement, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        OverlayManager overlay = ManagerSingleton<OverlayManager>.instance;
        ContentItemGrantingOverlay grantOverlay = overlay.contentItemGrantingOverlay;

        // Polls each frame until the granting overlay is the current overlay.
        while (overlay.currentOverlay!= grantOverlay)
        {
            yield return null;
        }

        if(grantOverlay && grantOverlay.collectAllButton)
        {
            // Collect All is disabled while waiting. Only the CollectAll step turns it back on, in
            // WaitedToFocus.
            grantOverlay.collectAllButton.interactable = false;
        }

        ContentItemRewardController currentItem = grantOverlay.currentItem;
        // ClickItem needs an item to exist, so it waits until one appears. CollectAll and Done
        // proceed even when currentItem is null.
        if(screenElement!=ItemGrantElement.CollectAll && screenElement != ItemGrantElement.Done)
        {
            while(currentItem==null)
            {
                currentItem = grantOverlay.currentItem;
                yield return null;
            }
        }

        // Interaction with the item is suspended during its animation and restored afterwards, so
        // the pointer is never placed on a moving item.
        if(currentItem)
        {
            currentItem.ChangeInteractionState(false);
            while(currentItem.animating)
            {
                yield return null;
            }
            currentItem.ChangeInteractionState(true);
        }

        // Runs only after the waits above, whichever element was requested.
        WaitedToFocus(screenElement, guidanceImage, id, focusOnly, indicator);
    }

    private void WaitedToFocus(ItemGrantElement screenElement, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        switch (screenElement)
        {
            case ItemGrantElement.CollectAll:
                //Click to dismiss popup needs to be closed to maintain focus on CollectAll button
                if (ManagerSingleton<OverlayManager>.instance && ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay)
                {
                    // The overlay's own interaction is switched off, and Collect All is made
                    // clickable again after WaitForOverlay disabled it.
                    ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ChangeInteractionState(false);
                    ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.collectAllButton.interactable = true;
                }
                base.Focus((int)screenElement, guidanceImage, null, focusOnly, indicator);
                break;
            case ItemGrantElement.Done:
                base.Focus((int)screenElement, guidanceImage, null, focusOnly, indicator);
                break;
            case ItemGrantElement.ClickItem:
                // Raises the blocker as an overlay, not a popup, without a FocusedElement slot.
                // The drag interaction is focused below.
                ShowBlockerClearPrevious(false, true);

                // The blocker's tint is turned off for this step. The FTUE action below turns it
                // back on.
                ManagerSingleton<RainierManager>.instance._mainMenuController.overlayBlocker.UseTint(false);

                ContentItemRewardDragInteraction dragInteraction = GetComponentInChildren<ContentItemRewardDragInteraction>();

                if (dragInteraction)
                {
                    // Completing the drag restores the tint, releases focus and unblocks the
                    // indicator if one was given.
                    dragInteraction.SetFtueAction(() =>
                    {
                        ManagerSingleton<RainierManager>.instance._mainMenuController.overlayBlocker.UseTint(true);
                        Unfocus();

                        if(indicator)
                        {
                            indicator.Unblock();
                        }
                    });

                    // If no drag interaction exists under this object, nothing is focused and the
                    // untinted blocker remains.
                    previousElement = new FocusedElement(dragInteraction.transform, this, true);

                    ShowGuidanceImage(guidanceImage, previousElement);
                }
                break;
            default:
                break;
        }
    }
}

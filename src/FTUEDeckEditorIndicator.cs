/*
 * Indicator for the deck editor screen that turns the selected element into the flags
 * RainierScreenIndicator uses: transition, yield focus, focus only, no-click, and which overlay or
 * animation to wait for. GetElementPos derives each flag from small element predicates and returns
 * the element as its integer position; GetAlt passes cardId along to name a specific card.
 */
using UnityEngine;


public class FTUEDeckEditorIndicator : RainierScreenIndicator {
    [Header("Add Card, Remove Card, Close Card should only be used on portrait")]
    [SerializeField]
    private DeckEditorScreenButtonController.DeckEditorScreenElement element;
    [SerializeField]
    bool onlyFocus;
    /// <summary>
    /// cardId is drawn only for the three card elements, yet GetAlt returns it whatever element is
    /// set.
    /// </summary>
    [DrawIf("element",
        DeckEditorScreenButtonController.DeckEditorScreenElement.DeckCard,
        DeckEditorScreenButtonController.DeckEditorScreenElement.LibraryCard,
        DeckEditorScreenButtonController.DeckEditorScreenElement.OpenableLibraryCard
        )]
    [SerializeField]
    string cardId = "";

    public FTUEDeckEditorIndicator() {
        screenType = ScreenType.DeckEditor;
    }

    protected override int GetElementPos() {
        SetTransition(WaitTransition());
        SetYieldFocus(YieldFocus());
        SetFocusOnly(onlyFocus);
        // No-click applies only in landscape; LibraryCard in portrait still gets transition and
        // yield focus but stays clickable.
        SetNoClick(GameManager.IsLandscapeAspectRatio() && NoClick());
        // CraftOpen also hands over the card purchase popup's AnimatedSetActive from the deck
        // editor button controller.
        if (element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftOpen) {
            SetAnimatedSetActive(ManagerSingleton<RainierManager>.instance._mainMenuController.deckEditorScreenButtonController.CardPurchasePopupParts.AnimatedSetActive);
        }
        // CraftConfirm waits for the pending popup overlay to close, while CraftOpen, AddCard and
        // RemoveCard wait for the add-card overlay to open; the cases never overlap, since
        // CraftConfirm is not in YieldForAddCardOverlay.
        if (element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftConfirm) {
            SetWaitForOverlayClose(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        } else if (YieldForAddCardOverlay()) {
            SetWaitForOverlayOpen(ManagerSingleton<OverlayManager>.instance.addCardOverlay);
        }

        return (int)element;
    }

    bool YieldForAddCardOverlay() {
        return element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftOpen
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.AddCard
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.RemoveCard;
    }

    /// <summary>
    /// Eight elements yield focus: both library card kinds, deck cards and the five craft elements
    /// listed.
    /// </summary>
    bool YieldFocus() {
        return element == DeckEditorScreenButtonController.DeckEditorScreenElement.LibraryCard
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.OpenableLibraryCard
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftAdd
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftRemove
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftConfirm
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftClose
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.CraftOpen
               || element == DeckEditorScreenButtonController.DeckEditorScreenElement.DeckCard;
    }

    bool NoClick() {
        return element == DeckEditorScreenButtonController.DeckEditorScreenElement.LibraryCard
            || element == DeckEditorScreenButtonController.DeckEditorScreenElement.DeckCard;
    }

    /// <summary>
    /// LibraryCard and DeckCard count as transitions besides Home and Back.
    /// </summary>
    bool WaitTransition() {
        return element == DeckEditorScreenButtonController.DeckEditorScreenElement.Home || element == DeckEditorScreenButtonController.DeckEditorScreenElement.Back
                                 || element == DeckEditorScreenButtonController.DeckEditorScreenElement.LibraryCard
                                 || element == DeckEditorScreenButtonController.DeckEditorScreenElement.DeckCard;
    }

    protected override string GetAlt() {
        return cardId;
    }
}

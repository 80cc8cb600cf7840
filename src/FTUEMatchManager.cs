/*
 * Steers the tutorial during a match by limiting what the player can touch and by placing guidance
 * pointers. Card-focusing calls first run ClearIndicators to undo the previous step. They then
 * pick a focused card and an optional drop target, disable the other buttons through BlockAll, and
 * ask MatchManager to re-evaluate possible actions. focusedCard, dropTarget, colliderStack and
 * ftueCardsSet hold the shared step state, while blockInputs and blockInspection are flags for
 * other code to read. Pointer methods forward to matchPointers, which is spawned only when the
 * tutorial runs; otherwise they do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;
using UnityEngine.UI;

public class FTUEMatchManager : MonoBehaviour
{
    #region Static Functions

    private static FTUEMatchManager _instance;
    /// <summary>
    /// Found by a scene search on first use and then cached; while no instance exists, each read
    /// searches again and returns null.
    /// </summary>
    public static FTUEMatchManager Instance { get { if (_instance == null) { _instance = FindObjectOfType<FTUEMatchManager>(); } return _instance; } }
    #endregion

    #region Member Variables
    /// <summary>
    /// Cards in the focused card's slot whose colliders are turned off while that card is focused;
    /// ClearIndicators turns them back on.
    /// </summary>
    private List<Card3D> colliderStack = new List<Card3D>();

    private FTUEMatchPointers matchPointers;

    private BIO_HUD_MatchInfoSidebar matchInfoSidebar { get { return MonoSingleton<MatchManager>.instance.MatchInfoSidebar; } }
    private BIO_HUD_AvatarDisplay avatarDisplay { get { return MonoSingleton<MatchManager>.instance.AvatarDisplay; } }
    private CentralMessageBar MessageBarScreenSpace { get { return MonoSingleton<MatchManager>.instance.MessageBarScreenSpace; } }
    private AttackOverlay attackOverlay { get { return MonoSingleton<MatchManager>.instance.attackOverlay; } }
    private BigCardMenu bigCardOverlay { get { return MonoSingleton<MatchManager>.instance.bigCardOverlay; } }
    private MulliganDisplayOverlay mulliganOverlay { get { return MonoSingleton<MatchManager>.instance.mulliganOverlay; } }
    private StackCardOverlay stackCardOverlay { get { return MonoSingleton<MatchManager>.instance.stackCardOverlay; } }
    private BattleMenuNavigation menuNavigator { get { return MonoSingleton<MatchManager>.instance.MenuNavigation; } }

    private bool allowMenuFocus;
    #endregion

    #region Public Properties

    public bool blockInputs { get; private set; }

    public bool ftueCardsSet { get; private set; }

    public bool blockInspection { get; private set; }

    public Card3D focusedCard { get; private set; }

    private Card3D dropTarget;
    private bool isLandscape;
    #endregion

    #region Unity Lifecycle
    void Awake()
    {
        // Without an FTUEManager, or when it is not running the tutorial, matchPointers stays null
        // and every pointer method becomes a no-op.
        if (!ManagerSingleton<FTUEManager>.instance)
        {
            return;
        }
        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            matchPointers = ManagerSingleton<FTUEManager>.instance.SpawnMatchPointers();
            // Orientation is read only once here, so SetIndicatorSettings chooses portrait or
            // landscape settings by the aspect ratio at startup.
            isLandscape = GameManager.IsLandscapeAspectRatio();
        }
    }
    #endregion

    #region Public Functions
    public void BlockOtherCards(string cardID, PlayerPos pos, string targetID = "", PlayerPos targetPos = PlayerPos.NONE, bool opponent = false)
    {
        ClearIndicators();
        var cardPoolObjects = new List<Transform>(ManagerSingleton<ResourceManager>.instance._PlayerCardPool);
        BoardPos boardPos = Board.GetBoardPos(pos, opponent ? PlayerID.Opponent : PlayerID.Local);
        BoardPos boardPosTarget = Board.GetBoardPos(targetPos, opponent ? PlayerID.Opponent : PlayerID.Local);
        // ClearIndicators has just cleared dropTarget, so this is true whenever targetID is given.
        bool looking4dropTarget = !string.IsNullOrEmpty(targetID) && !dropTarget;
        
        foreach (var cardPoolObject in cardPoolObjects)
        {
            // Stops once a card is focused, unless a drop target is still being searched for.
            if (focusedCard && !looking4dropTarget)
            {
                break;
            }
            if (cardPoolObject == null)
            {
                continue;
            }
            Card3D card = cardPoolObject.GetComponent<Card3D>();
            if (!card || card == focusedCard || card.cardInfo == null)
            {
                continue;
            }
            // The first card at the given position whose source ID matches, ignoring case, is
            // focused. For cards in a hand fan or selection slot, the slot's top card is focused
            // instead. For selection slots, every card in the slot is collected so its collider
            // can be disabled.
            if (!focusedCard && card.cardInfo.currentPos == boardPos && card.cardSourceID.Equals(cardID, System.StringComparison.OrdinalIgnoreCase))
            {
                if (card.owner is HandFanController)
                {
                    var handFan = card.owner as HandFanController;
                    focusedCard = handFan.LayoutController.FindExistingSlotForCard(card).GetTopCard();
                }
                else if (card.owner is CardSelectionSource)
                {
                    var cardSelectionSource = card.owner as CardSelectionSource;
                    focusedCard = cardSelectionSource.GetSlotForCard(card).TopCardInSlot;
                    colliderStack.AddRange(cardSelectionSource.GetSlotForCard(card).GetChildren());
                }                
                else if (card.owner is CardSelectionCarouselSource)
                {
                    var cardSelectionSource = card.owner as CardSelectionCarouselSource;
                    focusedCard = cardSelectionSource.GetSlotForCard(card).TopCardInSlot;
                    colliderStack.AddRange(cardSelectionSource.GetSlotForCard(card).CardsInSlot);
                }                
                else
                {
                    focusedCard = card;
                }
            }
            else if (looking4dropTarget && card.cardInfo.currentPos == boardPosTarget)
            {
                // A target matches by source ID or by card name, ignoring case; only the first
                // match is kept.
                if (card.cardSourceID.Equals(targetID, System.StringComparison.OrdinalIgnoreCase) || card.cardInfo.cardName.Equals(targetID, System.StringComparison.OrdinalIgnoreCase))
                {
                    looking4dropTarget = false;
                    dropTarget = card;
                    dropTarget.DropCardState(true);
                }
            }
        }
        if (focusedCard)
        {
            BlockAll(true);
            focusedCard.FocusCard(boardPosTarget);
            // The focused card is removed from the list so it keeps its collider while the rest of
            // its slot is disabled.
            colliderStack.Remove(focusedCard);
            foreach (var card in colliderStack)
            {
                card.view.ToggleCollider(false);
            }
            // Example: with no targetID this is true once a card is focused; with a targetID it is
            // true only if the drop target was found.
            ftueCardsSet = string.IsNullOrEmpty(targetID) || !!dropTarget;
        }
        
        // Runs even when no card matched, after the previous step's focus has already been
        // cleared.
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(false);
    }
    
    /// <summary>
    /// Does nothing unless the open counter selection menu is a ReparentDamageMenu. counterPos
    /// indexes that menu's damage cards and must be in range. The chosen damage card is focused
    /// through the private overload. The first pool card at dropPos matching targetID by source ID
    /// or name then becomes the drop target. When one is found, other cards waiting for a drop are
    /// cleared and the menu's done button is unfocused.
    /// </summary>
    public void DragDamageBlockCards(string targetID, BoardPos dropPos, int counterPos)
    {
        var reparentMenu = MonoSingleton<SelectionOverlayOpener>.instance.GetBattleMenu(MatchLogic.VariableSelectionSettings.SelectionMethod.Counter) as ReparentDamageMenu;
        if (reparentMenu != null)
        {
            BlockOtherCards(reparentMenu.GetDamageController().GetDamageCards()[counterPos]);
            var cardPoolObjects = new List<Transform>(ManagerSingleton<ResourceManager>.instance._PlayerCardPool);
            foreach (var cardPoolObject in cardPoolObjects)
            {
                if (cardPoolObject == null)
                {
                    continue;
                }
                Card3D card = cardPoolObject.GetComponent<Card3D>();
                if (!card || card == focusedCard || card.cardInfo == null)
                {
                    continue;
                }
                if (card.cardInfo.currentPos == dropPos && (card.cardSourceID.Equals(targetID, System.StringComparison.OrdinalIgnoreCase) || card.cardInfo.cardName.Equals(targetID, System.StringComparison.OrdinalIgnoreCase)))
                {
                    dropTarget = card;
                    dropTarget.DropCardState(true);
                    break;
                }
            }
            if (dropTarget != null)
            {
                reparentMenu.ClearOtherCardsWaitingForDrop(dropTarget);
                reparentMenu.GetMessageBar().FocusDoneButton(false);
            }
        }
    }

    /// <summary>
    /// Focuses every given card but records none of them in focusedCard, so ftueCardsSet stays
    /// false and ClearIndicators does not unfocus them.
    /// </summary>
    public void BlockOtherCards(List<Card3D> cards)
    {
        ClearIndicators();
        BlockAll(true);
        foreach (var card in cards)
        {
            card.FocusCard(BoardPos.Invalid);
        }

        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(false);
    }
    /// <summary>
    /// Marks the step as set at once, since no drop target is searched for.
    /// </summary>
    private void BlockOtherCards(Card3D card)
    {
        ClearIndicators();
        BlockAll(true);
        focusedCard = card;
        focusedCard.FocusCard(BoardPos.Invalid);
        ftueCardsSet = true;
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(false);
    }

    public void UnblockAllCards()
    {
        ClearIndicators();
        BlockAll(false);
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(false);
    }
    /// <summary>
    /// Sets blockInputs without calling BlockAll: it enables the end turn button and disables the
    /// avatar button, and leaves other sidebar buttons as they are.
    /// </summary>
    public void FocusEndButton()
    {
        ClearIndicators();
        blockInputs = true;
        matchInfoSidebar.EndTurnButton.ToggleButton(true, true);
        avatarDisplay.ToggleButton(false);
        SetFocusPos(matchInfoSidebar.EndTurnButton.EndButtonTransform);
    }

    /// <summary>
    /// Points at the done button with the UI variant, which, unlike SetFocusPos, is not suppressed
    /// while a menu is open.
    /// </summary>
    public void FocusDoneButton()
    {
        ClearIndicators();
        blockInputs = true;
        MessageBarScreenSpace.FocusDoneButton(true);
        avatarDisplay.ToggleButton(false);
        SetFocusPosOnUI(MessageBarScreenSpace.DoneButtonTransform);
    }

    public void PointToBoardStatusButton()
    {
        ClearIndicators();
        blockInputs = true;
        matchInfoSidebar.Local.BoardStatusIndicator.ToggleButton(true);
        SetArrowPosOnUI(matchInfoSidebar.Local.BoardStatusIndicator.transform);
    }
    /// <summary>
    /// Forgets the card only if it is the focused one; it does not call the card's own UnfocusCard.
    /// </summary>
    public void UnfocusCard(Card3D card)
    {
        if (focusedCard == card)
        {
            focusedCard = null;
            ftueCardsSet = false;
        }
    }

    public void DisablePointers()
    {
        if (matchPointers)
        {
            matchPointers.DisablePointers();
        }
    }

    public void SetIndicatorSettings(FTUEGuidanceImageSettings portraitSettings, FTUEGuidanceImageSettings landscapeSettings)
    {
        if (matchPointers)
        {
            matchPointers.SetIndicatorSettings(isLandscape ? landscapeSettings : portraitSettings);
        }
    }

    public void SetArrowPosToFirstActiveTargetInList(List<Transform> targetList)
    {
        if (matchPointers)
        {
            matchPointers.SetArrowPosToFirstActiveTargetInList(targetList);
        }
    }

    public void SetArrowPosOnUIToFirstActiveTargetInList(List<Transform> targetList)
    {
        if (matchPointers)
        {
            matchPointers.SetArrowPosOnUIToFirstActiveTargetInList(targetList);
        }
    }

    public void SetFocusPos(Transform target)
    {
        if (matchPointers)
        {
            // Skipped while any battle menu is open, unless SetAllowMenuFocus(true) was called.
            if (allowMenuFocus || !menuNavigator.IsAnyMenuOpen())
                matchPointers.SetFocusPos(target);
        }
    }

    public void SetFocusCard(Transform target)
    {
        if (matchPointers)
        {
            if (allowMenuFocus || !menuNavigator.IsAnyMenuOpen())
                matchPointers.SetFocusCard(target);
        }
    }

    public void SetFocusPosOnUI(Transform target)
    {
        if (matchPointers)
        {
            matchPointers.SetFocusPosOnUI(target);
        }
    }

    public void SetArrowPos(Transform target)
    {
        if (matchPointers)
        {
            matchPointers.SetArrowPos(target);
        }
    }

    public void SetArrowPosOnUI(Transform target)
    {
        if (matchPointers)
        {
            matchPointers.SetArrowPosOnUI(target);
        }
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Passing true sets blockInputs and disables the sidebar buttons, the avatar button and the
    /// done button focus; passing false reverses all four.
    /// </summary>
    public void BlockAll(bool state)
    {
        blockInputs = state;
        matchInfoSidebar.ToggleButtons(!state);
        avatarDisplay.ToggleButton(!state);
        MessageBarScreenSpace.FocusDoneButton(!state);
    }
    private void ClearIndicators()
    {
        if (focusedCard != null)
        {
            focusedCard.UnfocusCard();
        }
        if (dropTarget != null)
        {
            dropTarget.DropCardState(false);
        }
        // Colliders are restored before the list is cleared below; otherwise those cards would
        // stay unclickable.
        foreach (var card in colliderStack)
        {
            card.view.ToggleCollider(true);
        }
        focusedCard = null;
        dropTarget = null;
        colliderStack.Clear();
        ftueCardsSet = false;
        DisablePointers();
    }
    /// <summary>
    /// Undoes the focus and drop state as ClearIndicators does, then yields each frame until
    /// focusedCard becomes null, which within this class only UnfocusCard or ClearIndicators does.
    /// It does not reset ftueCardsSet or disable the pointers.
    /// </summary>
    public IEnumerator WaitForClearIndicators()
    {
        if (focusedCard != null)
        {
            focusedCard.UnfocusCard();
        }
        if (dropTarget != null)
        {
            dropTarget.DropCardState(false);
        }
        foreach (var card in colliderStack)
        {
            card.view.ToggleCollider(true);
        }

        while (focusedCard != null)
        {
            yield return null;
        }

        dropTarget = null;
        colliderStack.Clear();
    }
    #endregion

    #region Menu opening pause/resume
    /// <summary>
    /// The focus flag goes only to the menu navigator; the four overlays receive the state alone.
    /// </summary>
    public void SetPauseClose(bool state, bool focus = false)
    {
        attackOverlay.SetPauseClose(state);
        bigCardOverlay.SetPauseClose(state);
        stackCardOverlay.SetPauseClose(state);
        mulliganOverlay.SetPauseClose(state);
        menuNavigator.SetPauseClose(state, focus);
    }

    public void SetAllowMenuFocus(bool state)
    {
        allowMenuFocus = state;
    }

    public void SetBlockInspection(bool state)
    {
        blockInspection = state;
    }
    #endregion
}

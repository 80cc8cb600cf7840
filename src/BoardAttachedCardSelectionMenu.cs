/*
 * Runs a card-selection overlay in which the player picks cards attached to parent cards, shown on
 * a compact copy of the board. Tapping a card whose true owner is not a StadiumController makes it
 * the current parent, and the adapter puts it into selection mode for the compiled valid options.
 * Tapping a stadium-owned card sends it to the selection destination through the bridge, up to the
 * first group's maximum. attachedCardOriginalParents records the parent of each picked card, so
 * that returning and highlighting can route the card back to that parent or to the tiny board.
 * AssignSelectionBridge must run before any stadium card is tapped.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

public class BoardAttachedCardSelectionMenu : EntitySelectionOverlay, IBoardSelectionListener
{
    [SerializeField] private float returnCardsToBoardDelay_s = 0.5f;

    [SerializeField] private TinyBoard tinyBoardLayout;
    
    private ICardSelectionBridge selectionBridge;

    private Action<PlayerSelection> onFinished;
    /// <summary>
    /// The parent card that is currently in selection mode, or null when there is none;
    /// ReturnCardsInSelectionModeToTinyBoard clears it.
    /// </summary>
    private Card3D currentSelectedParentCard;
    /// <summary>
    /// Keyed by entityID and filled only for picks not owned by a stadium. A card must be removed
    /// before it is added again, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    private Dictionary<string, PlayerCardOwner> attachedCardOriginalParents = new Dictionary<string, PlayerCardOwner>();

    private List<Card3D> cardsInTinyBoard;

    public override bool MenuHasTemporaryCardOwner
    {
        get { return true; }
    }
    public override bool AllowBigCardInspection => true;
    public override bool AllowDeepInspectionWhileOpen => true;

    /// <summary>
    /// Addresses compiled from every selection group when a selection is stored; they are passed to
    /// the adapter each time a parent enters selection mode.
    /// </summary>
    private IEnumerable<CardAddress> validOptions;

    /// <summary>
    /// The custom view provider cast to the adapter interface; the cast throws if the provider does
    /// not implement it.
    /// </summary>
    private IBoardAttachedSelectionActionAdapter orientationAdapter
    {
        get { return (IBoardAttachedSelectionActionAdapter)customViewProvider; }
    }

    /// <summary>
    /// A card taken from the parent that is still selected is reattached by the adapter. A card
    /// from another parent goes straight back under that parent card, and the tiny board highlight
    /// is cleared. A card with no recorded parent, such as a stadium pick, goes back to the tiny
    /// board.
    /// </summary>
    public void ReturnSelectionToOwner(Card3D card)
    {
        //Card came from a Daldedor for Evolution/Devolution:
        if (attachedCardOriginalParents.ContainsKey(card.entityID))
        {
            Card3D originalParent = (Card3D)attachedCardOriginalParents[card.entityID];
            if (originalParent == orientationAdapter.GetSelectedParentCard())
            {
                orientationAdapter.ReturnCardToSelectedParent(card);
            }
            else
            {
                card.SetOwnership(originalParent, false, false, false, false, -1);
                tinyBoardLayout.SetHoverHighlight(false);
            }
        }

        //Otherwise, return to tiny board:
        else
        {
            card.SetOwnership(tinyBoardLayout, false, false, false);
        }
    }

    /// <summary>
    /// Uses the same routing as ReturnSelectionToOwner, so the hover highlight lands on the region
    /// where the card would be dropped.
    /// </summary>
    public void SetBoardRegionHoverHighlightForCard(Card3D card, bool isOn)
    {
        //Card came from a Daldedor for Evolution/Devolution:
        if (attachedCardOriginalParents.ContainsKey(card.entityID))
        {
            Card3D originalParent = (Card3D)attachedCardOriginalParents[card.entityID];
            if (originalParent == orientationAdapter.GetSelectedParentCard())
            {
                orientationAdapter.SetSelectionRegionHighlight(isOn);
            }
            else
            {
                tinyBoardLayout.SetHoverHighlight(isOn);
            }
        }

        //Otherwise, highlight the tiny board:
        else
        {
            tinyBoardLayout.SetHoverHighlight(isOn);
        }
    }

    protected override void StoreCastedSelection(PlayerSelection playerSelection)
    {
        base.StoreCastedSelection(playerSelection);
        // entitySelection is read only after the base call has stored the selection.
        validOptions = CompileValidSelectionEntityAddresses(entitySelection.selectionGroups);
        isAwaitingSelection = true;

        StartTinyBoardSelectionLogicOverride();
    }
    
    /// <summary>
    /// Sends taps on every tappable card of the first selection group to this menu, skipping cards
    /// that the tiny board reports as pending selection; later groups are not considered.
    /// </summary>
    void StartTinyBoardSelectionLogicOverride() {
        foreach(Card3D card in GetTappableCards(entitySelection.selectionGroups[0].validOptions))
        {
            if(!tinyBoardLayout.IsCardPendingSelection(card))
                card.OverrideOwnerTapBehavior(this, true);
        }
    }

    public override void AddSelection(Card3D card)
    {
        if (!(tinyBoardLayout.GetTrueOwnerForCard(card) is StadiumController))
        {
            // The recorded parent is whichever card the adapter reports as selected at the moment
            // of the pick.
            attachedCardOriginalParents.Add(card.entityID, orientationAdapter.GetSelectedParentCard());
        }

        base.AddSelection(card);
    }

    public override void RemoveSelection(Card3D card)
    {
        // The record is dropped before the base removal, so later routing treats the card as
        // having no parent.
        if (attachedCardOriginalParents.ContainsKey(card.entityID))
        {
            attachedCardOriginalParents.Remove(card.entityID);
        }

        base.RemoveSelection(card);
    }

    public void AssignSelectionBridge(ICardSelectionBridge bridge)
    {
        selectionBridge = bridge;
    }

    /// <summary>
    /// True only for cards taken from the parent that is currently selected; false for stadium
    /// picks and for cards from other parents.
    /// </summary>
    public bool CanReturnSelectedCardToHand(Card3D card)
    {
        return attachedCardOriginalParents.ContainsKey(card.entityID) && attachedCardOriginalParents[card.entityID] == orientationAdapter.GetSelectedParentCard();
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);

        tinyBoardLayout.SetupTinyBoard();

        Card3D activatedCard = GetActivatedCardForSelectionRequest(playerSelection);
        if (activatedCard != null)
        {
            // Tells the adapter whether the activating card is a Daldedor or a stadium; skipped
            // when no activated card is found.
            orientationAdapter.SetMovesActivatedCard(activatedCard.isDaldedor || activatedCard.isStadium);
        }
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);
        // Parent records do not survive a close, so the next selection starts with an empty map.
        attachedCardOriginalParents.Clear();
        ReturnCardsToRealBoard();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        base.OnLeave(NextMenu);
        //Return tiny board cards to real board
        //This uses a different route than the one used after CITM bc we can't CITM with multiple targets
        //  so we have to move them in the other direction
        if (!(NextMenu is CardInspectionMenu))
        {
            ReturnCardsToRealBoard();
        }
    }

    private void ReturnCardsToRealBoard()
    {
        // A parent still in selection mode is first handed back to the tiny board, and then the
        // tiny board returns its cards to their original owners.
        if (orientationAdapter.IsACardInSelectionMode())
        {
            ReturnCardsInSelectionModeToTinyBoard();
        }

        tinyBoardLayout.ReturnCardsToOriginalOwner();
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        base.OnReturn(PreviousMenu);

        //Return tiny board cards to tiny board
        //This is used after a card in the tiny board is displayed in the CITM, and the cards need to return to the tiny board
        if (!(PreviousMenu is CardInspectionMenu))
        {
            tinyBoardLayout.SetupTinyBoard();
        }

        // Unity's implicit bool check also treats a destroyed card as absent. The selected
        // parent's highlight is suppressed again and re-evaluated after the menu that was on top
        // closes.
        if (currentSelectedParentCard)
        {
            currentSelectedParentCard.view.suppressSelectionHighlight = true;
            currentSelectedParentCard.view.ReEvaluateSelectionHighlights();
        }

        // Tap overrides are applied again on every return, just as they are when the selection is
        // first stored.
        StartTinyBoardSelectionLogicOverride();
    }

    /// <summary>
    /// Tapping the current parent again opens card inspection instead. Tapping a different parent
    /// first returns the old one. For stadium cards, with maxAmount 2 and two cards already
    /// selected, the tap is ignored.
    /// </summary>
    void IBoardSelectionListener.ReportSelection(Card3D selection)
    {
        // The limit comes only from the first selection group.
        int numToSelect = entitySelection.selectionGroups[0].maxAmount;
        if (!(tinyBoardLayout.GetTrueOwnerForCard(selection) is StadiumController))
        {
            //Re-report selection of the parent card, show card inspection
            if (currentSelectedParentCard != null && selection == currentSelectedParentCard)
            {
                cardInspectionMenu.Show(selection);
                return;
            }

            if (orientationAdapter.IsACardInSelectionMode())
            {
                ReturnCardsInSelectionModeToTinyBoard();
            }

            currentSelectedParentCard = selection;
            orientationAdapter.EnterSelectionModeForParentCard(selection, validOptions, entitySelection);
        }
        else
        {
            if (allSelectedCards.Count < numToSelect)
            {
                selectionBridge.SendCardToSelectionDestination(selection);
            }
        }
    }

    public void ReturnCardsInSelectionModeToTinyBoard()
    {
        // Cleared before the adapter acts, so no stale parent remains if the same card is tapped
        // again.
        currentSelectedParentCard = null;
        orientationAdapter.ReturnSelectedParentToTinyBoard();
    }

    /// <summary>
    /// Options with no parentEntityID are tappable themselves unless they are already selected;
    /// child options make their parent tappable instead. For example, A (no parent) plus B and C
    /// (both with parent P) gives {A, P}, or {P} if A is already selected. The HashSet removes
    /// duplicates, and its order is not the order of the options.
    /// </summary>
    private List<Card3D> GetTappableCards(IEnumerable<EntityOption> entityOptions)
    {
        // Grab unique parentEntityIDs
        HashSet<string> parentEntityIDs = new HashSet<string>();
        foreach (EntityOption option in entityOptions)
        {
            //parents
            if (string.IsNullOrEmpty(option.parentEntityID))
            {
                if (allSelectedCards.Find(card => card.entityID == option.entityID) == null)
                {
                    parentEntityIDs.Add(option.entityID);
                }
                continue;
            }

            //children
            parentEntityIDs.Add(option.parentEntityID);
        }

        // Convert parentEntityIDs to cards
        List<Card3D> cards = new List<Card3D>();
        foreach (string id in parentEntityIDs)
        {
            cards.Add(MonoSingleton<MatchManager>.instance.GetCard(id));
        }
        
        return cards;
    }

    public override void OnTimeExpired()
    {
        // The adapter handles the timeout before the base behaviour runs.
        orientationAdapter.HandleTimeExpired();
        base.OnTimeExpired();
    }
}

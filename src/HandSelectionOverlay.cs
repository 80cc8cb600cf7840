/*
 * Entity selection overlay that uses a HandFanController as the hand, exposing it through
 * IHandProvider and keeping card dragging in step with how full the selection is. On return it
 * asks the hand for a new selection built from the valid options. When time expires it recalls
 * dragged cards, and on cleanup it detaches the selected cards from their parents.
 */
using Platform.Sdk;
using System.Collections.Generic;
using UnityEngine;

public class HandSelectionOverlay : EntitySelectionOverlay, IHandProvider {
    public HandFanController HandController {
        get {
            return handController;
        }
    }

    public HandController Hand {
        get {
            return handController;
        }
    }

    public override bool AllowBigCardInspection {
        get {
            return true;
        }
    }

    [SerializeField]
    private HandFanController handController;
    protected override void CleanupCards(List<Card3D> cards) {
        handController.FinishSelection();
        // The loop runs over a copy, so it is unaffected if cards changes while each card is
        // detached; the original list is cleared afterwards.
        List<Card3D> cards_to_remove = new List<Card3D>();
        cards_to_remove.AddRange(cards);
        //release all selection cards from their current parent
        foreach (Card3D card in cards_to_remove) {
            card.view.SetForcedDraggableHighlight(false);
            card.positioner.StopAllAnimations();
            card.positioner.SetParent(null, true);
        }
        cards.Clear();
    }

    public override void OnReturn(BattleMenu PreviousMenu) {
        base.OnReturn(PreviousMenu);
        handController.RequestSelection(CompileValidOptions(entitySelection.selectionGroups));
    }
    /// <summary>
    /// Handles removing all cards from this selection when time has ran out.
    /// </summary>
    public override void OnTimeExpired() {
        // Dragged cards are recalled before the base expiry handling runs.
        handController.RecallDraggedCards(false);
        base.OnTimeExpired();
    }

    public override void AddSelection(Card3D card) {
        base.AddSelection(card);
        // Once the selection is full, dragging is turned off, but only while the hand is in
        // SELECTION state. For example, with totalMaxAmount 3 the third selected card disables it.
        if (allSelectedCards.Count == entitySelection.totalMaxAmount && IsHandInSelectionMode)
            handController.interactable.SetCardDraggability(false);
    }

    public override void RemoveSelection(Card3D card) {
        base.RemoveSelection(card);
        // Removing any selection frees a slot, so dragging is turned back on.
        if (IsHandInSelectionMode)
            handController.interactable.SetCardDraggability(true);
    }

    private bool IsHandInSelectionMode {
        get {
            return handController.currHandState == HandFanController.HandState.SELECTION;
        }
    }

}

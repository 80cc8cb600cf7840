/*
 * Drives the hand while a selection request is open, with a CardPickupHandler deciding between
 * lifting a card and scrolling. SetupForSelectionRequest must run first, because ForceHighlights
 * and CanDragCard call Contains on validCardEIDs, which throws on null. An upward drag past 50
 * pixels picks up a valid card. Horizontal movement scrolls the layout through DragVelocity, and a
 * drag that is clearly horizontal blocks pickup until release. Adding or removing cards, or
 * changing draggability, re-runs the highlighting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class HandFanSelectionInteractions : IHandFanInteraction {
    
    private const float dragThreshold = 50f;
    private bool areCardsDraggable = true;
    private bool enforceHorizontalDragThreshold = true;
    private IEnumerable<string> validCardEIDs;

    /// <summary>
    /// Cards removed from the hand since the last setup; they keep a cleared highlight until added
    /// back.
    /// </summary>
    private List<Card3D> cardsRemovedFromSelectionHand = new List<Card3D>();
    private CardDrag dragMover;
    private HandFanController handController;
    private HandLayoutAsset layout;

    private BigCardMenu bigCardMenu;

    private CardPickupHandler pickupHandler;

    public bool CanDrag(Card3D card) => pickupHandler.CanDrag(card);
    public BaseCardDrag.AllowedDragDirection DragDirection => pickupHandler.DragDirection;

    public HandFanSelectionInteractions(HandFanController handController, HandLayoutAsset layout, BigCardMenu bigCardMenu, CardDrag dragger, bool enforceHorizontalDragThreshold) {
        this.handController = handController;
        dragMover = dragger;
        this.layout = layout;
        this.bigCardMenu = bigCardMenu;
        this.enforceHorizontalDragThreshold = enforceHorizontalDragThreshold;
        
        pickupHandler = new CardPickupHandler(dragger, BaseCardDrag.AllowedDragDirection.UP, dragThreshold,
            CanDragCard, true, OnCardPickedUp, OnNonPickupDrag);
    }

    public void SetupForSelectionRequest(IEnumerable<string> validCards) {
        areCardsDraggable = true;
        validCardEIDs = validCards;
        
        cardsRemovedFromSelectionHand.Clear();
        // Depends on validCardEIDs having been assigned just above.
        ForceHighlights();
    }

    public void FinishSelectionRequest() {
        validCardEIDs = null;
    }

    private void ForceHighlights() {
        foreach (HandCardSlot slot in handController.HandSlots) {
            if (slot) {
                // Only the bottom card of each slot can be highlighted, and only when it is valid
                // and cards are draggable.
                Card3D bottomCard = slot.GetBottomCard();
                foreach (Card3D card in slot.CardsInSlot) {
                    card.view.SetForcedDraggableHighlight(areCardsDraggable && card == bottomCard && validCardEIDs.Contains(card.entityID));
                }
            }
        }

        foreach (Card3D card in cardsRemovedFromSelectionHand) {
            card.view.SetForcedDraggableHighlight(false);
        }

        // Runs after highlights are forced, so re-evaluation sees the current selection state.
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(false);
    }
    
    public void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        // Presses on animating cards are ignored, so no drag is started and the layout is not
        // told.
        if (card.positioner.isAnimating) return;
        
        pickupHandler.StartNewDrag(card, touchPosScreen);

        layout.OnDragStart(handController);
    }

    public void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        if (dragMover == null) return;
        if (card.positioner.isAnimating) return;

        // Moves of any card other than the one the pickup handler is tracking are ignored.
        if (card == pickupHandler.TrackedCard) {
            pickupHandler.HandleDrag(card, touchPosScreen);
        }
    }

    public bool CanDragCard(Card3D card) {
        // While FTUEMatchManager blocks inputs, only the focused card can be dragged.
        return areCardsDraggable && validCardEIDs.Contains(card.cardInfo.entityID) && (!FTUEMatchManager.Instance.blockInputs || card.cardFocused);
    }
    
    private void OnCardPickedUp(Card3D card) { 
		
    }

    private void OnNonPickupDrag(Vector2 frameDragVector, Vector2 totalDragVector) {
        // For example, a frame drag of -20 px on a 1000 px wide screen gives a velocity of 0.02.
        layout.DragVelocity = -frameDragVector.x / Screen.width;
        
        // Pickup is blocked only when total movement is mostly horizontal and longer than 50
        // pixels.
        if (enforceHorizontalDragThreshold && Mathf.Abs(totalDragVector.x) > Mathf.Abs(totalDragVector.y) && Mathf.Abs(totalDragVector.x) > dragThreshold) {
            pickupHandler.BlockPickupUntilNextRelease();
        }
    }

    public void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false) {
        // With drop handling prohibited, the touched card is only cleared and no drop is
        // processed.
        if (!prohibitDropHandling) {
            pickupHandler.HandleDrop(card);
        } else {
            pickupHandler.ClearTouchedCard();
        }

        layout.OnDragStop();
    }
    
    public void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        // Only in landscape matches with a selection bridge does a normal tap send the card to its
        // destination; an alt press, or any tap otherwise, shows the big card.
        if (!isAltPress && MonoSingleton<MatchManager>.instance.IsLandscapeMatch && handController.SelectionBridge != null) {
            if (handController.SelectionBridge.CanCardBeSentToDestination(card)) {
                handController.SelectionBridge.SendCardToSelectionDestination(card);   
            }
        } else {
			if (slotAnim != null) {
				AnywhereCoroutine.Instance.StopCoroutine(slotAnim);
			}
			Transform slot = card.positioner.transform.parent;
			slotAnim = AnywhereCoroutine.Instance.StartCoroutine(CardPresetAnimations.SelectHandSlot(slot, card));
			bigCardMenu.Show(card, slot);
        }
    }

    public void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress) { }

    public void OnEnter(Card3D card, Vector2 touchPosScreen)
    {
        layout.StartCardHoverFeedback(card);
    }

    public void OnExit(Card3D card, Vector2 touchPosScreen)
    {
        layout.EndCardHoverFeedback(card);
    }

    private bool IsCardValid (Card3D card) {
        return validCardEIDs.Any(option => option == card.entityID);
    }

    /// <summary>
    /// Returns any dragged card through the pickup handler and stops layout dragging.
    /// </summary>
    public void RecallDraggedCards(bool isInstant = false)
    {
        pickupHandler.RecallDrag(isInstant);

        layout.OnDragStop();
    }

    public void OnCardAdded(Card3D card) {
        cardsRemovedFromSelectionHand.Remove(card);
    }

    public void OnCardAddedPostMoverAssignment(Card3D card) {
        ForceHighlights();
    }

    public void OnCardRemoved(Card3D card) {
        cardsRemovedFromSelectionHand.Add(card);
        ForceHighlights();
    }
    
    public void SetCardDraggability(bool areCardsDraggable) {
        this.areCardsDraggable = areCardsDraggable;
        ForceHighlights();
    }
    
	/// <summary>
	/// Shared between taps, so each tap stops the previous selection animation first.
	/// </summary>
	private Coroutine slotAnim;

}

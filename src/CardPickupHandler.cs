/*
 * Decides when a touched card becomes a picked-up drag. StartNewDrag records the card and the
 * start point. HandleDrag compares the total vertical drag against a threshold in the allowed
 * directions. If the pickup check allows, it switches the card to the drag mover and fires the
 * pickup callback; otherwise it may play an invalid-selection animation. Drag motion that is not a
 * pickup goes to a separate callback with per-frame and total deltas. HandleDrop gives the card to
 * an accepting drop target or sends it back to its previous mover, and RecallDrag cancels an
 * active pickup.
 */
using UnityEngine;

public class CardPickupHandler : IDragStatusProvider
{
    public delegate bool CanPickupCardCheck(Card3D card);

    /// <summary>
    /// PENDING waits for enough drag distance. PICKED_UP means the card is under the pickup mover.
    /// BLOCKED is set only by BlockPickupUntilNextRelease and stops pickup attempts, because
    /// HandleDrag only tries while PENDING.
    /// </summary>
    public enum CardPickupState
    {
        PENDING,
        BLOCKED,
        PICKED_UP
    }

    public delegate void OnCardPickup(Card3D pickedUpCard);

    public delegate void OnUndeterminedDrag(Vector2 frameDragDelta, Vector2 totalDragVector);

    private Card3D touchedCard;
    private CardPickupState currPickupState;

    private BaseCardDrag pickupMover;
    private BaseCardDrag.AllowedDragDirection pickupDirection;
    private float pickupDistance;
    private bool shakeCardOnPickupFailure;

    private CanPickupCardCheck IsPickupAllowed;
    private OnCardPickup cardPickupCallback;
    private OnUndeterminedDrag nonPickupDragCallback;

    public Card3D TrackedCard
    {
        get { return touchedCard; }
    }

    public CardPickupState CurrentPickupState
    {
        get { return currPickupState; }
    }

    public BaseCardDrag.AllowedDragDirection DragDirection
    {
        get { return pickupDirection; }
    }

    /// <summary>
    /// Exposes the configured pickup check to IDragStatusProvider callers; the check must be
    /// non-null, since it is invoked directly.
    /// </summary>
    public bool CanDrag(Card3D card)
    {
        return IsPickupAllowed.Invoke(card);
    }

    private Vector2 dragStartPos = Vector2.zero;
    private Vector2 lastDragPos = Vector2.zero;

    public CardPickupHandler(BaseCardDrag dragMover, BaseCardDrag.AllowedDragDirection pickupDirection,
        float pickupDistance, CanPickupCardCheck isPickupAllowed, bool shakeCardOnPickupFailure, OnCardPickup cardPickupCallback, OnUndeterminedDrag nonPickupDragCallback)
    {
        pickupMover = dragMover;
        this.pickupDirection = pickupDirection;
        this.pickupDistance = pickupDistance;
        IsPickupAllowed = isPickupAllowed;
        this.shakeCardOnPickupFailure = shakeCardOnPickupFailure;
        this.cardPickupCallback = cardPickupCallback;
        this.nonPickupDragCallback = nonPickupDragCallback;

        this.touchedCard = null;
        currPickupState = CardPickupState.PENDING;
        lastDragPos = Vector2.zero;
        dragStartPos = Vector2.zero;
    }

    /// <summary>
    /// Replaces all configuration and resets the drag state exactly as the constructor does, so one
    /// instance can be reused.
    /// </summary>
    public void Reconfigure(BaseCardDrag dragMover, BaseCardDrag.AllowedDragDirection pickupDirection,
        float pickupDistance, CanPickupCardCheck isPickupAllowed, bool shakeCardOnPickupFailure, OnCardPickup cardPickupCallback, OnUndeterminedDrag nonPickupDragCallback)
    {
        pickupMover = dragMover;
        this.pickupDirection = pickupDirection;
        this.pickupDistance = pickupDistance;
        IsPickupAllowed = isPickupAllowed;
        this.shakeCardOnPickupFailure = shakeCardOnPickupFailure;
        this.cardPickupCallback = cardPickupCallback;
        this.nonPickupDragCallback = nonPickupDragCallback;

        this.touchedCard = null;
        currPickupState = CardPickupState.PENDING;
        lastDragPos = Vector2.zero;
        dragStartPos = Vector2.zero;
    }

    public void ClearTouchedCard()
    {
        touchedCard = null;
        currPickupState = CardPickupState.PENDING;
    }
    

    /// <summary>
    /// Called to begin the drag process.
    /// </summary>
    public void StartNewDrag(Card3D card, Vector2 startDragPos)
    {
        // No drag starts while the card is animating or has no parent; the previous tracked card
        // and state are then left as they were.
        if (card.positioner.isAnimating || card.positioner.parent == null)
            return;
        currPickupState = CardPickupState.PENDING;
        touchedCard = card;
        dragStartPos = lastDragPos = startDragPos;

        // A current mover that plays interaction feedback is told the card was pressed.
        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger colorAnimProvider)
            colorAnimProvider.CardPressed(card);
    }

    public void HandleDrag(Card3D draggedCard, Vector2 currDragPos)
    {
        // Pickup is considered only for the card StartNewDrag recorded, and only while PENDING.
        if(draggedCard == touchedCard)
        {
            if(currPickupState == CardPickupState.PENDING)
            {
                var totalDragVector = currDragPos - dragStartPos;
                // Example: with pickupDistance 50 and only UP allowed, a drag from (0,0) to
                // (10,60) has y 60 > 50 and tries a pickup, while a drag to (10,-60) does not.
                if (DragDistanceExceedsThreshold(totalDragVector))
                {
                    // Pressed feedback ends once the threshold is crossed, whether or not the
                    // pickup succeeds.
                    ICardInteractionAnimationTrigger colorAnimProvider = draggedCard.positioner.CurrentMover as ICardInteractionAnimationTrigger;
                    if (colorAnimProvider != null) colorAnimProvider.CardUnPressed(draggedCard);
                    
                    if (IsPickupAllowed.Invoke(draggedCard))
                    {
                        FTUEMatchManager.Instance.DisablePointers();
                        // Switching to PICKED_UP first means later HandleDrag calls stop
                        // forwarding motion to the non-pickup callback.
                        currPickupState = CardPickupState.PICKED_UP;
                        draggedCard.positioner.SetMover(pickupMover);
                        cardPickupCallback(draggedCard);
                    }
                    else if (shakeCardOnPickupFailure && colorAnimProvider != null && !FTUEMatchManager.Instance.blockInputs)
                            colorAnimProvider.InvalidSelection(draggedCard);
                }
            }
        }

        // Runs for any card, tracked or not, in PENDING or BLOCKED; the first delta is measured
        // from the previous call and the second from the drag start.
        if (currPickupState !=CardPickupState.PICKED_UP)
            nonPickupDragCallback((currDragPos - lastDragPos), (currDragPos - dragStartPos));

        // Updated after forwarding so the next frame delta is relative to this call.
        lastDragPos = currDragPos;
    }

    public void HandleDrop(Card3D card)
    {
        // A drop counts only if the current mover is a BaseCardDrag whose current target accepts
        // this card; that target then takes the card.
        if (card.positioner.CurrentMover is BaseCardDrag dragMover && dragMover.CurrentDropTarget != null 
            && dragMover.CurrentDropTarget.CanReceiveDrop(card))
        {
            ICardInteractionAnimationTrigger colorAnimProvider = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
            if (colorAnimProvider != null) colorAnimProvider.CardReleased(card);

            dragMover.CurrentDropTarget.OnReceiveDrop(card);
        }
        else
        {
            ICardInteractionAnimationTrigger colorAnimProvider = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
            if (colorAnimProvider != null) colorAnimProvider.CardUnPressed(card);
            
            // Only a picked-up card has a pickup mover on top of its stack to return from;
            // otherwise the movers are left alone.
            if(currPickupState == CardPickupState.PICKED_UP)
                card.positioner.GoToPreviousMover();
        }

        // Every drop resets the tracked card and returns the state to PENDING, which also lifts
        // BLOCKED.
        ClearTouchedCard();
    }

    /// <summary>
    /// Stays in effect until StartNewDrag or ClearTouchedCard, which HandleDrop calls, resets the
    /// state to PENDING.
    /// </summary>
    public void BlockPickupUntilNextRelease()
    {
        currPickupState = CardPickupState.BLOCKED;
    }

    /// <summary>
    /// Does nothing unless a tracked card is picked up; isInstant is passed to GoToPreviousMover so
    /// the card snaps into the previous mover's position.
    /// </summary>
    public void RecallDrag(bool isInstant = false)
    {
        if (touchedCard != null && currPickupState == CardPickupState.PICKED_UP)
        {
            ICardInteractionAnimationTrigger colorAnimProvider = touchedCard.positioner.CurrentMover as ICardInteractionAnimationTrigger;
            if (colorAnimProvider != null) colorAnimProvider.CardUnPressed(touchedCard);
            
            touchedCard.positioner.GoToPreviousMover(isInstant);
            ClearTouchedCard();
        }
    }

    private bool DragDistanceExceedsThreshold(Vector2 dragVector)
    {
        // Only the y component is tested, so horizontal movement alone never triggers a pickup.
        return (pickupDirection.HasFlag(BaseCardDrag.AllowedDragDirection.UP) && DistanceExceedsThresholdForDirection(dragVector, BaseCardDrag.AllowedDragDirection.UP)) || 
            (pickupDirection.HasFlag(BaseCardDrag.AllowedDragDirection.DOWN) && DistanceExceedsThresholdForDirection(dragVector, BaseCardDrag.AllowedDragDirection.DOWN));
    }

    private bool DistanceExceedsThresholdForDirection(Vector2 dragVector, BaseCardDrag.AllowedDragDirection direction)
    {
        // The absolute value makes a negative pickupDistance act like its positive value, and the
        // comparisons are strict, so a drag of exactly that distance is not enough.
        var thresholdDist = Mathf.Abs(pickupDistance);

        switch (direction)
        {
            case BaseCardDrag.AllowedDragDirection.UP: return dragVector.y > thresholdDist;
            case BaseCardDrag.AllowedDragDirection.DOWN: return dragVector.y < -thresholdDist;
            // Any direction other than UP or DOWN never exceeds the threshold.
            default: return false;
        }
    }
}

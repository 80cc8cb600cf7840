using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Placeholder for an eventual element of deck peek wherein the information is
/// presented using a specific, and different card 3D presentation pattern. We need
/// to know when the stack has popped up in its entirety, and when the card stuff
/// has gracefully returned to the deck, without playing the closing animation.
/// All card3Ds when present in this mover, are functionally frozen, and thus
/// inaccessible and shielded from FX and other mover actions, hence, XCardMover.
/// </summary>
public class DeckStackLifter : CardMover
{
    [SerializeField] private Transform stackLiftAnchor;

    [SerializeField] private Transform setStackMarker;
    [SerializeField] private Transform liftedStackMarker;
    [SerializeField] private AnimationCurve liftCurve;
    [SerializeField] private float liftDuration;

    private UnityAction _onLiftPeak = null;
    private UnityAction _onLiftReturned = null;
    public enum StackLiftState { IdleLow, Lifting, IdleHigh, Lowering }
    StackLiftState stackLiftState;
    List<Card3D> liftedCards;
    int numCardsReparentedToLifter;
    int numCardsToLift;

    public void LiftStack(List<Card3D> cardsToLift, UnityAction onLiftPeak, UnityAction onLiftReturn)
    {
        // Only one lift runs at a time; a lift requested while not idle at the bottom is dropped
        // with an error.
        if (stackLiftState != StackLiftState.IdleLow)
        {
            Debug.LogError("Can't lift if we're already lifting! External operation or card anim queues need to prevent this from happening.");
            return;
        }

        // This will be the current deck position, or could be updated to the bench position should that elusive animation ever be designed
        stackLiftAnchor.position = setStackMarker.position; 
        liftedCards = cardsToLift;
        _onLiftPeak = onLiftPeak;
        _onLiftReturned = onLiftReturn;
        numCardsToLift = cardsToLift.Count;
        numCardsReparentedToLifter = 0;
        stackLiftState = StackLiftState.Lifting;

        // Each SetMover triggers MoverStart, whose queued reparent counts toward starting the
        // shared lift once all cards arrive.
        for (int card = 0; card < numCardsToLift; card++)
        {
            cardsToLift[card].positioner.SetMover(this);
        }
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);
        positioner.QueueAnimation(new CardReparentAnimation(stackLiftAnchor, true), this);
        positioner.QueueAnimation(new CardAnimEventTrigger(NotifyOfCompletedReparent, true), this);
        // Each card waits here until the whole stack has reached the top before running later
        // queued animations.
        positioner.QueueAnimation(new CardAnimAwait(IsLiftAnimComplete), this);
    }

    /// <summary>
    /// This is called when a user drags a specific card (which should
    /// be in stack lift mover) off the stack. We can now treat that card
    /// as any other card being interacted with, but we need to setup and
    /// tear down some specifics first
    /// </summary>
    public void RemoveLiftedCard(Card3D card)
    {
        // The card's remaining lift animations are cleared so it no longer waits on the stack.
        liftedCards.Remove(card);
        card.positioner.ClearUpcomingQueuedAnimationForMoverType(MoverType.DeckLift);
    }

    public void ReturnStack()
    {
        // reverse the order so the top card doesn't stay on top in the deck
        for (int c = liftedCards.Count -1; c >= 0; c--)
        {
            liftedCards[c].ReturnToOwner();
        }
        if (liftedCards.Count == 0)
        {
            InvokeLiftReturnedCallback(null);
            return;
        }
        // This requirement to not merge is confusing; might be another way to trigger taking action
        // once the lift is fully returned, but this seems convenient with certain limitations
        liftedCards[0].positioner.QueueAnimation(new CardAnimEventTrigger(InvokeLiftReturnedCallback, false), null);
        stackLiftState = StackLiftState.Lowering;
    }

    private void NotifyOfCompletedReparent(CardPositioner positioner)
    {
        numCardsReparentedToLifter++;
        // The lift starts only when every card has reparented; with zero cards it never starts and
        // the peak callback never fires.
        if (numCardsReparentedToLifter == numCardsToLift)
        {
            BeginLiftAnim();
        }
    }

    private void InvokeLiftReturnedCallback(CardPositioner finalSetCard_unused)
    {
        // receiver is responsible for presetting everything,
        // as in they need to destroy this lift state,
        // or certainly should have the information
        stackLiftState = StackLiftState.IdleLow;
        liftedCards.Clear();
        _onLiftReturned?.Invoke();
    }

    #region LocalLift
    private void BeginLiftAnim()
    {
        // Alternative solution to abstracting coroutine starts is wack, 
        // still not convinced Coroutines are correctly scalable, but certainly
        // faster in a very limited set of situations.
        AnywhereCoroutine.Instance.StartCoroutine(LiftStack());
    }

    IEnumerator LiftStack()
    {
        Vector3 startWorldPos = setStackMarker.position;
        Vector3 endWorldPos = liftedStackMarker.position;

        // Time is sampled before each frame, so the last frame may stop short of curve value 1 and
        // the anchor can end slightly below the lifted marker.
        for (float time = 0; time < liftDuration; time += Time.smoothDeltaTime)
        {
            stackLiftAnchor.position = Vector3.Lerp(startWorldPos, endWorldPos, liftCurve.Evaluate(time / liftDuration));
            yield return null;
        }

        stackLiftState = StackLiftState.IdleHigh;
        // Invoked without a null check, so a lift must always be given a peak callback.
        _onLiftPeak.Invoke();
    }

    public bool IsLiftAnimComplete()
    {
        return !(stackLiftState == StackLiftState.Lifting);
    }
    public bool IsIdle()
    {
        return stackLiftState == StackLiftState.IdleLow;
    }
    #endregion
}

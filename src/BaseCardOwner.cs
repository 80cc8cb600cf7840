/*
 * Supplies default, mostly no-op behavior for objects that own cards and receive card input
 * events, for subclasses to override. Ownership changes drive optional sound effects: gaining a
 * card queues the gained-motion-complete hook on the card once a mover has been assigned, and
 * losing one queues the lost-motion-start hook. Both hook getters return null here, so nothing is
 * queued unless a subclass supplies a hook. Settlement runs in a coroutine that waits for the
 * card's positioner to stop animating and then calls OnGainOwnershipSettled.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Audio.API;
using UnityEngine;

/*
 * Base class for all card owners
 * This isn't a singleton, but I still think it's appropriate to call it a manager
 */
public class BaseCardOwner : MonoBehaviour, ICardOwner, ICardInteraction {

    [SerializeField] private float hoveredCardUniformScale = 1.1f;

    public float HoveredCardUniformScale {
        get { return hoveredCardUniformScale; }
    }

    public virtual bool IsPersistentOwner {
        get { return false; }
    }

    public virtual bool CanGainCard(Card3D card) {
        return true;
    }

    /// <summary>
    /// Returns null by default, so no mover is supplied for the card unless a subclass overrides
    /// this.
    /// </summary>
    public virtual CardMover GetMover(Card3D card3D) {
        return null;
    }

    public virtual void AfterGainOwnershipMoverAssignment(OwnerData data) {
        QueueSFX_GainOwnershipMotionComplete(data.card);
    }

    private void QueueSFX_GainOwnershipMotionComplete(Card3D card) {
        QueueOptionalCardSFX(card, GetSFX_GainedCardMotionComplete());
    }

    private void QueueSFX_LoseOwnershipMotionStart(Card3D card) {
        QueueOptionalCardSFX(card, GetSFX_LostCardMotionStarted());
    }

    private void QueueOptionalCardSFX(Card3D card, AudioControlHook sfx) {
        // Skips when either the hook or the card is missing or destroyed, so subclasses that
        // return null from the SFX getters queue nothing.
        if(!sfx || !card) { return; }
        card.EnqueueSfxTrigger(sfx);
    }

    public virtual PlayerPos playerPos {
        get { return PlayerPos.NONE; }
    }

    public virtual void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
    }

    public virtual void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
    }

    public virtual void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling)
    {
    }

    public virtual void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
    }

    public virtual void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {

    }

    public virtual void OnDragFocusLost(Card3D card)
    {

    }

    public virtual void OnEnter(Card3D card, Vector2 touchPosScreen)
    {
    }

    public virtual void OnExit(Card3D card, Vector2 touchPosScreen)
    {
    }

    public virtual void OnGainOwnership(OwnerData data, bool gainedFromDrop = false) {
        
    }

    public virtual void OnGainOwnershipSettled(Card3D card, PlayerID pID)
    {

    }

    public virtual void OnLoseOwnership(OwnerData data, bool droppingCard = false, bool reveal = false)
    {
        QueueSFX_LoseOwnershipMotionStart(data.card);
    }

    protected virtual AudioControlHook GetSFX_LostCardMotionStarted() {
        return null;
    }

    protected virtual AudioControlHook GetSFX_GainedCardMotionComplete() {
        return null;
    }

    /// <summary>
    /// Does nothing when there is no match manager or no reveal mover, leaving the card's current
    /// mover in place.
    /// </summary>
    protected void SendCardThroughRevealMover(Card3D card)
    {
        if (MatchManager.instance != null && MatchManager.instance.RevealMover != null)
        {
            card.positioner.SetMover(MatchManager.instance.RevealMover);
        }
    }

    public virtual void Reveal(Card3D card) {
        
    }

    public virtual Vector3 PreferredCardScale(Card3D card)
    {
        return Vector3.one;
    }

    public virtual void PrepareForDrop(ICardDropListener dropListener)
    {
    }

    public virtual void StopWaitingForDrop()
    {

    }

    /// <summary>
    /// Polls once per frame until the positioner stops animating; a null card or positioner skips
    /// the wait, and OnGainOwnershipSettled is still called.
    /// </summary>
    public virtual IEnumerator IE_PrepareForOwnershipSettlement(Card3D card, PlayerID pID) {
        if(card != null && card.positioner != null) {
            while(card.positioner.isAnimating) {
                yield return null;
            }
        }
        OnGainOwnershipSettled(card, pID);
    }
}

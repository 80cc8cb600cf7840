/*
 * Stacks cards in a slot by offsetting each one by cardOffset multiplied by its card order, and
 * turns cards whose entity ID starts with "PRIVATE" 180 degrees about Y. Of the interaction
 * callbacks, only an invalid selection does anything: it starts a shake on the card's current
 * mover transform, and only one shake runs at a time.
 */
using DG.Tweening;
using UnityEngine;

public class ProcessingMover : ZeroMover, ICardInteractionAnimationTrigger, ISequenceProvider, IEndpointPositionOffsetProvider, IEndpointRotationOffsetProvider
{
    public override bool IsRootMoverForRealOwner => true;

    [SerializeField]
    private Vector3 cardOffset;

    private Coroutine shakingAnim;

    public void CardPressed(Card3D card)
    {
       
    }

    public void CardUnPressed(Card3D card)
    {
        
    }

    public void CardReleased(Card3D card)
    {
       
    }

    public void InvalidSelection(Card3D card)
    {
        if (shakingAnim != null)
            return;
        // The completion callback clears the handle, which lets a later invalid selection start a
        // new shake.
        shakingAnim = StartCoroutine(CardPresetAnimations.InvalidSelectionSlot(card.positioner.CurrentMover.transform, initScale.x, () => { SetInvalidToNull(); }));
    }

    private void SetInvalidToNull()
    {
        shakingAnim = null;
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        int position = positioner.CardOrder;
        // For example, a cardOffset of (0, 0.01, 0) and card order 3 give (0, 0.03, 0).
        return cardOffset * position;
    }
    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        if (positioner.card.entityID.StartsWith("PRIVATE"))
            return Quaternion.Euler(0, 180f, 0);
        else
            return Quaternion.identity;
    }
}

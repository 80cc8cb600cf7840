/*
 * Runs cards through a mover that, for a card leaving an active or bench slot on either side,
 * first detaches it, slides it by a world offset and waits before the base mover start runs. Cards
 * are tracked from MoverStart to MoverEnd so that Refresh can snap each one, hidden, to its final
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

public class Card3DDaldedorAttachmentController : BasicMover
{
    [SerializeField] private float offsetAnimDuration = 0.5f;
    [SerializeField] private Vector3 offsetAmount_World = new Vector3(0, -.5f, 0);
    [SerializeField] private float postOffsetDelay = 0.75f;
    /// <summary>
    /// Cards whose MoverStart has run but whose MoverEnd has not; Refresh walks this list.
    /// </summary>
    private List<CardPositioner> movedCards = new List<CardPositioner>();
    
    protected override void MoverStart(CardPositioner positioner)
    {
        movedCards.Add(positioner);
        positioner.StopAllAnimations();
        positioner.card.view.ResetCardScaleImmediately();

        if (positioner.LastMoverType == MoverType.ActiveSlot
            || positioner.LastMoverType == MoverType.BenchSlot
            || positioner.LastMoverType == MoverType.OppoActiveSlot
            || positioner.LastMoverType == MoverType.OppoBenchSlot)
        {
            //Slide the card off its current slot.
            positioner.QueueAnimation(CardReparentAnimation.ToNull(), this);
            // With the default offset the card drops 0.5 world units from where it is now, keeping
            // its rotation at unit scale.
            positioner.QueueAnimation(new CardAnimTimed(offsetAnimDuration, Space.World, positioner.worldPosition + offsetAmount_World, positioner.worldRotation, Vector3.one), this);
            positioner.QueueAnimation(new CardAnimDelay(postOffsetDelay), this);
        }
        base.MoverStart(positioner);
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        movedCards.Remove(positioner);
        base.MoverEnd(positioner);
    }
    
    public override void Refresh()
    {
        foreach (var movedCard in movedCards)
        {
            movedCard.StopAllAnimations();
            movedCard.card.view.ResetCardScaleImmediately();
            movedCard.card.view.TransitionToHidden();
            base.QueueInstantAnimToFinalPosition(movedCard);
        }
    }
}

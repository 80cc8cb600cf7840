/*
 * Drop target for the stadium spot. It moves the placed stadium aside while a droppable card
 * hovers, returns it if that card leaves, and forgets it once a drop lands or ownership is lost.
 */
using UnityEngine;

public class StadiumCardDropTarget : PlayerCardDropTarget
{
    private Card3D currentHeldCard;

    public override void OnHoverEnter(Card3D card)
    {
        // A droppable hover pushes the stadium aside only when one is already held.
        if (CanReceiveDrop(card) && currentHeldCard != null)
        {
            MoveCurrentStadiumOutOfTheWay();
        }
        base.OnHoverEnter(card);
    }

    public override void OnHoverExit(Card3D card)
    {
        // Hovering the held stadium itself over the target does not send it back.
        if (CanReceiveDrop(card) && currentHeldCard != null && card != currentHeldCard)
        {
            ReturnCurrentStadium();
        }
        base.OnHoverExit(card);
    }

    public override bool OnReceiveDrop(Card3D card)
    {
        // The reference is cleared before base handling, so the dropped card's arrival starts from
        // no held stadium.
        if (CanReceiveDrop(card)) { ClearCurrentStadium(); }
        return base.OnReceiveDrop(card);
    }

    public void AssignCurrentStadium(Card3D stadium)
    {
        currentHeldCard = stadium;
    }

    public void StadiumOwnershipLost(Card3D removedStadium)
    {
        if (removedStadium == currentHeldCard)
        {
            ClearCurrentStadium();
        }
    }

    public void ClearCurrentStadium()
    {
        currentHeldCard = null;
    }

    public void MoveCurrentStadiumOutOfTheWay()
    {
        //Move current stadium over to under the combat shield before the held stadium is dropped
        CardAnimTimed anim = new CardAnimTimed();
        anim.durationInSeconds = 0.15f;
        // A fixed position with a −20 degree yaw, reached in 0.15 seconds; this needs a held
        // stadium.
        anim.targetTransform.position = new Vector3(-8f, 0, -1f);
        anim.targetTransform.rotation = Quaternion.Euler(0f, -20f, 0f);

        currentHeldCard.positioner.QueueAnimation(anim);
    }

    public void ReturnCurrentStadium()
    {
        currentHeldCard.positioner.StopAllAnimations();
        currentHeldCard.ReturnToOwner();
    }
}

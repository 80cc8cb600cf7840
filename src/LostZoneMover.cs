/*
 * Collects cards at this mover's origin. Unless the previous mover type has a sequence, a card is
 * parented here and animated over 0.25 s to zero local position, identity rotation and zero scale,
 * so it shrinks away. The instant path does the same in zero time.
 */
using UnityEngine;

public class LostZoneMover : CardMover
{
    public override bool IsRootMoverForRealOwner => true;

    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);

        if (!HasSequence(positioner.LastMoverType))
        {
            positioner.QueueAnimation(GetParentingAnim(), this);
            positioner.QueueAnimation(GetAnimToFinalPosition(0.25f), this);
        }
    }

    private static CardAnimTimed GetAnimToFinalPosition(float duration)
    {
        return new CardAnimTimed(duration, Space.Self, Vector3.zero, Quaternion.identity, Vector3.zero);
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(GetParentingAnim(), this);
        pos.QueueAnimation(GetAnimToFinalPosition(0), this);
    }
}

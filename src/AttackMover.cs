/*
 * Reparents a positioner to this mover; the animation argument is ignored.
 */
using UnityEngine;
using HighlightState = HighlightView.HighlightState;

public class AttackMover : ZeroMover
{
    public void ParentPositionerToThis(CardTransformAnimation anim, CardPositioner positioner)
    {
        positioner.QueueAnimation(GetParentingAnim(), this);
    }
}

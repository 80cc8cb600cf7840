/*
 * Moves a card to an inspector-set position, rotation and scale, in self or world space, using a
 * set duration and ease. The normal path and the instant path both reparent the card first and
 * then tween it; the instant path uses a duration of zero.
 */
using DG.Tweening;
using UnityEngine;

public class BasicMover : CardMover
{
    public float durationInSeconds = 1f;
    public Ease easeing = Ease.OutQuad;

    public Space targetSpace = Space.Self;
    public Vector3 targetPosition = Vector3.zero;
    public Vector3 targetRotation = Vector3.zero;
    public Vector3 targetScale = new Vector3(1f,1f,1f);

    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);
        positioner.QueueAnimation(GetParentingAnim(), this);
        positioner.QueueAnimation(GetAnimToFinalPosition(durationInSeconds), this);
    }

    private CardAnimTimed GetAnimToFinalPosition(float dur)
    {
        // targetRotation holds Euler angles in degrees and is converted here; the initializer
        // assigns space from targetSpace again.
        return new CardAnimTimed(dur, targetSpace, targetPosition, Quaternion.Euler(targetRotation), targetScale)
        {
            space = targetSpace,
            easeType = easeing
        };
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(GetParentingAnim(), this);
        pos.QueueAnimation(GetAnimToFinalPosition(0f), this);
    }
}

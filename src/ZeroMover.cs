/*
 * Moves each arriving card with one timed, eased animation after reparenting it, unless the
 * previous mover type supplies a sequence for this mover. The endpoint flags let subclasses that
 * provide offsets have the animation ask for them. Serialized fields set the layers, easing and
 * duration.
 */
using DG.Tweening;
using UnityEngine;

public class ZeroMover : CardMover
{
    //! this is all-card anim duration
    public float durationInSeconds = 1.0f;
    public Ease easeing = Ease.OutQuad;
    public bool stopPreviousAnimations = false;
    
    [SerializeField]
    protected int fallbackStartLayer = -1;
    [SerializeField]
    protected int fallbackEndLayer = -1;
    [SerializeField]
    bool adjustEndpointWithOffsetProvidedByMover = false;
    [SerializeField]
    bool adjustEndpointWithRotationProvidedByMover = false;

    protected override void MoverStart(CardPositioner positioner)
    {
        // Because this runs before base.MoverStart, it stops only the animations queued by earlier
        // movers.
        if (stopPreviousAnimations)
        {
            positioner.StopAllAnimations();
        }
        base.MoverStart(positioner);

        // When the previous mover type has a sequence for this mover, that sequence replaces the
        // default move.
        if (!HasSequence(positioner.LastMoverType))
        {
            CardAnimTimed anim = GetAnimToFinalPosition(durationInSeconds);

            positioner.QueueAnimation(GetParentingAnim(), this);
            positioner.QueueAnimation(anim, this);
        }
    }

    CardAnimTimed GetAnimToFinalPosition(float duration)
    {
        return new CardAnimTimed
        {
            startingLayer = fallbackStartLayer,
            endingLayer = fallbackEndLayer,
            durationInSeconds = duration,
            easeType = easeing,
            adjustEndpointWithOffsetProvidedByMover = this.adjustEndpointWithOffsetProvidedByMover,
            adjustEndpointWithRotationProvidedByMover = this.adjustEndpointWithRotationProvidedByMover
        };
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(GetParentingAnim(), this);
        // The instant path builds the same animation with zero duration.
        pos.QueueAnimation(GetAnimToFinalPosition(0), this);
    }
}

/*
 * Piles discarded cards on this mover, each one card depth further along negative z according to
 * its CardOrder. Cards returning from the discard display overlay are stopped, unparented and
 * delayed by an order-scaled delay capped at the match's maximum. All other cards get the base
 * class's staggered delay. When the previous mover type has no sequence, the card is detached,
 * given the mover's view mode, parented here, lifted off the board over one second and then moved
 * to its pile offset in 0.2 s.
 */
using UnityEngine;
using NaughtyAttributes;
using MEC;
using DG.Tweening;

public class DiscardMover : MultiCardDelayMover, IEndpointPositionOffsetProvider
{
    public override bool IsRootMoverForRealOwner => true;

    public float offsetFromBoard = 10.0f;

    protected override void MoverStart(CardPositioner positioner)
    {

        if (positioner.LastMoverType == MoverType.DiscardDisplayOverlay)
        {
            // The delay grows with the card's order and is capped. With a returnDelay of 0.05,
            // CardOrder 4 asks for 0.2 s, or maxDelay if that is smaller.
            CardAnimDelay delay = new CardAnimDelay(Mathf.Min(MonoSingleton<MatchManager>.instance.paths.maxDelay, positioner.CardOrder * MonoSingleton<MatchManager>.instance.paths.returnDelay));
            positioner.StopAllAnimations();
            positioner.SetParent(null, true);
            positioner.QueueAnimation(delay, this);
        }
        else
        {
            QueueInitialDelay(positioner, ShouldStopAndClearAnimations(positioner));
        }
        base.MoverStart(positioner);
        if (!HasSequence(positioner.LastMoverType))
        {

            CardAnimViewTransition viewAnim = new CardAnimViewTransition();
            viewAnim.getViewModeFromMover = true;

            CardReparentAnimation param = GetParentingAnim();

            CardAnimTimed lift = new CardAnimTimed();
            lift.easeType = Ease.InOutQuad;
            lift.durationInSeconds = 1f;
            // After parenting, the card rises to offsetFromBoard along negative local z before
            // settling at its pile offset.
            lift.targetTransform.position = new Vector3(0, 0, -offsetFromBoard);

            CardAnimTimed timedAnim = new CardAnimTimed();
            timedAnim.easeType = Ease.InQuad;
            timedAnim.durationInSeconds = 0.2f;
            timedAnim.adjustEndpointWithOffsetProvidedByMover = true;
            timedAnim.startingLayer = 10;

            positioner.QueueAnimation(CardReparentAnimation.ToNull(), this);
            positioner.QueueAnimation(viewAnim, this);
            positioner.QueueAnimation(param, this);
            positioner.QueueAnimation(lift, this);
            positioner.QueueAnimation(timedAnim, this);
        }

    }

    /// <summary>
    /// True makes QueueInitialDelay stop the card's animations and unparent it. The excluded types
    /// keep their running animations.
    /// </summary>
    private static bool ShouldStopAndClearAnimations(CardPositioner positioner)
    {
        return positioner.LastMoverType != MoverType.RevealCard && // This is needed if a card is being revealed but is to be discarded, e.g. Professor Sycamore
               positioner.LastMoverType != MoverType.DetachedFromBench && // This is for attached cards on bench
               positioner.LastMoverType != MoverType.DetachedFromActive && // This is for attached cards on active
               positioner.LastMoverType != MoverType.DetachedFromPending // This is for attached cards on pending
               ;
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        base.MoverEnd(positioner);
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        // For example, CardOrder 2 gives z = -2 * cardDepth, stacking each later card further out.
        return new Vector3(0, 0, -positioner.CardOrder*Card3D.cardDepth);
    }

    /// <summary>
    /// Instant version: it applies the mover's view mode, parents the card and places it at its
    /// pile offset in zero time on layer 10.
    /// </summary>
    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);

        CardAnimViewTransition viewAnim = new CardAnimViewTransition();
        viewAnim.getViewModeFromMover = true;
        pos.QueueAnimation(viewAnim, this);

        pos.QueueAnimation(GetParentingAnim(), this);

        CardAnimTimed timedAnim = new CardAnimTimed();
        timedAnim.easeType = Ease.InQuad;
        timedAnim.durationInSeconds = 0f;
        timedAnim.adjustEndpointWithOffsetProvidedByMover = true;
        timedAnim.startingLayer = 10;
        pos.QueueAnimation(timedAnim, this);
    }

}

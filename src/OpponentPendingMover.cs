/*
 * Places cards in the opponent's pending area. If no previous mover sequences are set, or they
 * hold none for the card's last mover type, the card is parented here and tweened with the
 * serialized duration and ease. Serialized flags decide whether the endpoint uses this mover's
 * position and rotation offsets. The position offset is cardOffset times CardOrder. The rotation
 * offset is identity for PlayerCardInfo cards and a 180 degree turn about y for all others.
 */
using UnityEngine;
using DG.Tweening;

public class OpponentPendingMover : CardMover, IEndpointPositionOffsetProvider, IEndpointRotationOffsetProvider
{
    [SerializeField]
    Vector3 cardOffset = default;

    [SerializeField]
    bool adjustEndpointWithOffsetProvidedByMover = default;

    [SerializeField]
    bool adjustEndpointWithRotationProvidedByMover = default;

    public override bool IsRootMoverForRealOwner => true;

    public float durationInSeconds = 0.25f;
    public Ease easeing = Ease.OutCubic;
    public bool stopPreviousAnimations = false;

    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);

        // Checks previousMoverSequences for null before asking it, so a mover with no sequences
        // always plays the default move.
        if (previousMoverSequences == null || !previousMoverSequences.HasSequence(positioner.LastMoverType))
        {
            CardAnimTimed timed = new CardAnimTimed();
            timed.easeType = easeing;
            timed.durationInSeconds = durationInSeconds;
            timed.adjustEndpointWithOffsetProvidedByMover = adjustEndpointWithOffsetProvidedByMover;
            timed.adjustEndpointWithRotationProvidedByMover = adjustEndpointWithRotationProvidedByMover;

            positioner.QueueAnimation(GetParentingAnim(), this);
            positioner.QueueAnimation(timed, this);
        }
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        // For example, a cardOffset of (1, 0, 0) and CardOrder 3 gives (3, 0, 0).
        return cardOffset * positioner.CardOrder;
    }

    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        if (positioner.card.cardInfo is PlayerCardInfo)
        {
            return Quaternion.identity;
        }
        return Quaternion.Euler(0, 180, 0);
    }

    /// <summary>
    /// Instant version of the default move: the same offset and rotation flags with zero duration.
    /// </summary>
    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);

        CardAnimTimed timed = new CardAnimTimed();
        timed.easeType = easeing;
        timed.durationInSeconds = 0f;
        timed.adjustEndpointWithOffsetProvidedByMover = adjustEndpointWithOffsetProvidedByMover;
        timed.adjustEndpointWithRotationProvidedByMover = adjustEndpointWithRotationProvidedByMover;
        pos.QueueAnimation(GetParentingAnim(), this);
        pos.QueueAnimation(timed, this);
    }

}

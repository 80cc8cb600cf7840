using UnityEngine;

/// <summary>
/// Plays the detach sequence for the location of the card it was attached to, or keeps the previous
/// mover type if none exists.
/// </summary>
public class CardDetachMover : CardMover
{
    protected override void MoverStart(CardPositioner positioner)
    {
        // The detach sequence must be queued before the base start so it plays first.
        QueueDetachSequence(positioner);
        base.MoverStart(positioner);
    }

    private void QueueDetachSequence(CardPositioner positioner)
    {
        MoverType detachSequenceStartPoint = GetDetachSequenceStartPointValue(positioner.card);

        if (!MonoSingleton<MatchManager>.instance.DetachSequences.HasSequence(detachSequenceStartPoint))
        {
            SetMoverType(positioner.LastMoverType);
            return;
        }

        SetOwnMoverTypeToMatchParentLocation(detachSequenceStartPoint);

        positioner.QueueSequence(MonoSingleton<MatchManager>.instance.DetachSequences.GetSequence(detachSequenceStartPoint), this);
    }

    private MoverType GetDetachSequenceStartPointValue(Card3D detachedCard)
    {
        // A card not attached to another card starts from Default.
        if (detachedCard.owner as Card3D == null)
        {
            return MoverType.Default;
        }
         
        return (detachedCard.owner as Card3D).positioner.CurrentMover.Type;
       
    }

    private void SetOwnMoverTypeToMatchParentLocation(MoverType parentLocation)
    {
        SetMoverType(GetDetachedCardMoverStartPoint(parentLocation));
    }

    /// <summary>
    /// Sequence data assumes the cards exist on the opponent's board, but this mover is only used by combat card effects which are
    /// generally local-player centric.  Really, we should just have a detach sequence that queries for the card owner to use. 
    /// </summary>
    private MoverType GetDetachedCardMoverStartPoint(MoverType parentLocation)
    {
        // Own and opponent locations map to the same detached type; unknown locations fall back to
        // active.
        switch (parentLocation)
        {
            case MoverType.ActiveSlot:
            case MoverType.OppoActiveSlot:
                return MoverType.DetachedFromActive;
            case MoverType.BenchSlot:
            case MoverType.OppoBenchSlot:
                return MoverType.DetachedFromBench;
            case MoverType.PendingSlot:
            case MoverType.OppoPendingSlot:
                return MoverType.DetachedFromPending;
            default:
                return MoverType.DetachedFromActive;
        }
    }
}

/*
 * A card mover that animates a card into this object's RectTransform and picks the animation from
 * the type of the card's previous mover. Private cards get a small z offset and a 180-degree Y
 * rotation through the offset-provider interfaces, and the final-location animation opts into
 * both. After a move completes, the card's world scale is recorded, and a later return from card
 * inspection uses it. For prize cards, a prize-slot index toggle is queued after the move, and the
 * index is hidden again when the mover ends.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class CardUIMover : CardRectTransformMover, IEndpointRotationOffsetProvider, IEndpointPositionOffsetProvider
{
    public FillRectOptions options;

    public float GetCurrentScaleFactor()
    {
        // Delegates to the rect's card-fit scale.
        return MyRect.GetCardFitScale();
    }

    public void Setup()
    {
        // Records the rect's current local scale as the baseline scale.
        initScale = MyRect.localScale;
    }

	public override void MoverEnd( CardPositioner positioner )
    {
        base.MoverEnd(positioner);
        if (positioner.card) {
            // Hides the prize index that MoverStart queued to toggle on for prize cards.
            positioner.card.view.HidePrizeIndex();
        }
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        if (!IsRectAssigned)
        {
            // Setup only runs while no rect is assigned, so the baseline scale is taken once.
            Setup();
        }

        base.MoverStart(positioner);
        
        // Replaces any earlier completion handler, so a scale recorded by an earlier move does not
        // carry its old callbacks into this one.
        options.onCompleteAction = SetCardScale;

        if (positioner.card && positioner.card.IsPrivate)
        {
            // Private cards must use the offset and rotation from GetCardPositionOffset and
            // GetCardRotationOffset.
            options.adjustEndpointWithOffsetProvidedByMover = true;
            options.adjustEndpointWithRotationProvidedByMover = true;
        }

        if (positioner.LastMover == null || positioner.LastMoverType == MoverType.None)
        {
            // A card with no earlier mover is bounced into the rect.
            CardPresetAnimations.PositionInRectWithBounce(positioner, this, MyRect, options);
        }
        else if (positioner.LastMoverType == MoverType.CardDrag)
        {
            options.onCompleteAction += SetCardScale;
            CardPresetAnimations.PlayCardToUISlot(positioner, this, MyRect, options);
        }
        else if (positioner.LastMoverType == MoverType.CardInspection)
        {
            // Coming back from inspection uses the scale captured by SetCardScale after an earlier
            // move, not the options object.
            CardPresetAnimations.ReturnFromBigCard(positioner, this, MyRect, cardScale);
        }
        else
        {
            options.onCompleteAction += SetCardScale;
            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, options, $"CardUIMover {Type}");
        }

        if (positioner.card && positioner.card.IsPrize)
        {
            // Queued after the move animation, so the slot index changes only once the card
            // arrives.
            positioner.QueueAnimation(new CardAnimEventTrigger(TogglePrizeSlotIndex), this);
        }
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        if (!positioner.card || !positioner.card.IsPrivate)
        {
            return Vector3.zero;
        }

        // Can't have the card be at same z-pos as background image or it won't render right
        return new Vector3(0, 0, -0.1f);
    }

    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        if (!positioner.card || !positioner.card.IsPrivate)
        {
            return Quaternion.identity;
        }

        // Turns private cards 180 degrees about Y to match the z offset used above.
        return Quaternion.Euler(0f, 180f, 0f);
    }

    private void SetCardScale(CardTransformAnimation anim, CardPositioner positioner)
    {
        // World-space scale at the end of the animation, read later when returning from
        // inspection.
        cardScale = positioner.transform.lossyScale;
    }

    protected override CardAnimTimed GetInstantAnimToFinalLocation(CardPositioner pos)
    {
        // Works on a copy so the zero duration does not leak into the shared options used by
        // animated moves.
        FillRectOptions newOptions = new FillRectOptions(options);
        newOptions.durationInSeconds = 0f;

        if (pos.card && pos.card.IsPrivate)
        {
            newOptions.adjustEndpointWithRotationProvidedByMover = true;
        }

        return CardPresetAnimations.GetRectAnimation(pos, MyRect, newOptions);
    }
}

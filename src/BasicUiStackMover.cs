/*
 * Holds cards as a stack in a UI rect and shows a count badge when more than one card is present,
 * plus an optional one-based slot number. MoverStart chooses the move from the card's previous
 * mover type: a return from big-card inspection, a half-second cubic move from either discard
 * pile, an instant move from offscreen or the discard overlay, or a default move. Each rect move
 * stores the card's world scale in cardScale when it completes. Setup has to run before use so
 * that initScale is taken from the rect.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using HighlightState = HighlightView.HighlightState;

public class BasicUiStackMover : CardRectTransformMover
{
    [SerializeField] private TextMeshProUGUI stackCount;
    [SerializeField] private TextMeshProUGUI slotIndexLabel;
    [SerializeField] private GameObject stackCountParent = null;
    [SerializeField] private int restingLayer = 12;

    private string cardEntityID;
    private bool isSetup = false;

    public void Setup(bool isActive)
    {
        // Only the first call records the scale, so a later Setup after the rect has been animated
        // keeps the original resting scale.
        if (!isSetup)
        {
            initScale = MyRect.localScale;
        }
        gameObject.SetActive(isActive);
        isSetup = true;
    }

    public void ShowSlotIndex(int index)
    {
        if (slotIndexLabel == null)
        {
            return;
        }

        slotIndexLabel.gameObject.SetActive(true);
        // The index is zero-based for display, so index 2 shows "3".
        slotIndexLabel.SetText((index + 1).ToString());
    }

    public void HideSlotIndex()
    {
        if (slotIndexLabel == null)
        {
            return;
        }

        slotIndexLabel.gameObject.SetActive(false);
    }

    protected override void MoverStart(CardPositioner positioner) 
	{
        base.MoverStart(positioner);
        if (positioner.LastMoverType == MoverType.CardInspection)
        {
            CardPresetAnimations.ReturnFromBigCard(positioner, this, MyRect, cardScale, restingLayer);
        }
        else if(positioner.LastMoverType == MoverType.DiscardPile ||
                positioner.LastMoverType == MoverType.OppoDiscardPile)
        {
            // Moves from a discard pile start on layer 11 and settle on restingLayer over half a
            // second.
            FillRectOptions options = new FillRectOptions();
            options.durationInSeconds = 0.5f;
			options.easeType = Ease.InOutCubic;
            options.startingLayer = 11;
			options.endingLayer = restingLayer;
			options.onCompleteAction = SetCardScale;
            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, options, $"Discard To {Type}", true);
        }
        else if (positioner.LastMoverType == MoverType.Offscreen ||
                positioner.LastMoverType == MoverType.DiscardDisplayOverlay)
        {
            FillRectOptions options = new FillRectOptions();
            options.endingLayer = restingLayer;
            options.easeType = Ease.Linear;
            options.onCompleteAction = SetCardScale;
            // A zero duration puts the card in place with no visible travel.
            options.durationInSeconds = 0f;
            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, options, $"Offscreen to {Type}", true);
        }
        else
        {
            FillRectOptions options = new FillRectOptions();
            options.startingLayer = 11;
            options.endingLayer = restingLayer;
            options.onCompleteAction = SetCardScale;
            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, options, $"Default {Type}", true);
        }

        if (ShowPrizeIndexLabel)
            positioner.QueueAnimation(new CardAnimEventTrigger(TogglePrizeSlotIndex, false), this);

        // The count is refreshed at both start and end, so the badge tracks cards arriving and
        // leaving.
        UpdateCount();
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        base.MoverEnd(positioner);

        if (positioner.card)
        {
            positioner.card.view.HidePrizeIndex();
        }

        UpdateCount();
    }

    private void SetCardScale(CardTransformAnimation anim, CardPositioner positioner)
    {
        // lossyScale is the world scale, read once the move has finished.
        cardScale = positioner.card.transform.lossyScale;
    }

    private void UpdateCount()
    {
        // With one card the badge is hidden; with three cards it is shown with the text "3".
        stackCountParent.SetActive(NumMovedCards > 1);
        stackCount.SetText(NumMovedCards.ToString());
    }

    protected override CardAnimTimed GetInstantAnimToFinalLocation(CardPositioner pos)
    {
        // Instant placement centers the card with no rotation and zero duration and ends on the
        // resting layer.
        return new CardAnimTimed(0f, Space.Self, Vector3.zero, Quaternion.identity, GetTargetScale())
        {
            endingLayer = restingLayer
        };
    }
}

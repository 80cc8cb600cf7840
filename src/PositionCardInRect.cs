/*
 * Card mover that animates a card into this RectTransform, choosing a board-specific move, a
 * bounce move or a plain move depending on where the card came from and the serialized flags.
 * MoverStart queues the animations on the card's positioner and remembers that positioner.
 * MoverEnd clears it again. While it is set, OnRectTransformDimensionsChange re-queues a move so
 * the card follows the rect as it resizes. The Override/Reset pairs each save one field of options
 * and restore it later, so each Reset should follow its own Override.
 */
using DG.Tweening;
using LANNOLIX.Commands;
using UnityEngine;

public class PositionCardInRect : CardRectTransformMover
{
    [SerializeField] private bool setCardSize = true;
    [SerializeField] private bool bounceOnComplete = true;
    [SerializeField] private bool updateOnRectTransformDimensionChange = true; //This is useful for elements that change dimensions based on content length
    [SerializeField] protected FillRectOptions options;

    private FillRectOptions rectTransformChangedOptions;
    private bool moverActive = false;
    protected CardPositioner movedCardPositioner;
    /// <summary>
    /// These fields hold the values replaced by the matching Override call; a Reset without an
    /// earlier Override writes -1 for the layers or 0.15 for the duration into options.
    /// </summary>
    int savedStartingLayer = -1;
    int savedEndingLayer = -1;
    /// <summary>
    /// Only the move from the board path reads animDuration; OverwriteDuration changes this field,
    /// not options.durationInSeconds.
    /// </summary>
    private float animDuration = 0.5f;
    private float savedDuration = 0.15f;

    public void OverwriteDuration(float newDuration)
    {
        animDuration = newDuration;
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        // When no rect is assigned yet, the current local scale is recorded as the initial scale
        // before the base class runs.
        if (!IsRectAssigned)
        {
            initScale = MyRect.localScale;
        }
        

        movedCardPositioner = positioner;
        // Stops whatever the positioner was animating, so the newly queued moves do not fight
        // earlier ones.
        positioner.StopAllAnimations();
        base.MoverStart(positioner);

        rectTransformChangedOptions = new FillRectOptions(options); //copy our options
        rectTransformChangedOptions.startingLayer = options.endingLayer; //~Reset expects our ending layer to become our starting layer~ 

        if (Type == MoverType.PrizeCardDisplayOverlay)
        {
            MyRect.localScale = initScale; //reset our scale - in case we are trying to animate on top of an exiting card in user gallery
        }

        // Cards coming from the board get a fresh options set with animDuration and InOutCubic
        // easing; they always record scale on completion and never bounce, and only the layers are
        // carried over from options.
        if (positioner.LastMoverType == MoverType.PrizeCardBoard)
        {
            FillRectOptions opts = new FillRectOptions();
            opts.startingLayer = options.startingLayer;
            opts.endingLayer = options.endingLayer;
            opts.durationInSeconds = animDuration;
            opts.easeType = Ease.InOutCubic;
            opts.endingLayer = options.endingLayer;
            opts.onCompleteAction = SetCardScale;
            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, opts);
        }
        else
        {
            if (setCardSize) //extra option to make this mover size-aware
            {
                options.onCompleteAction += SetCardScale;
            }

            if (bounceOnComplete) //extra option to make it bounces AFTER THE CARD FLIP
            {
                CardPresetAnimations.QueuePositionInRectWithBounce(positioner, this, MyRect, options);
            }
            else
            {
                CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, options, "PCIR NoBounce " + positioner.name);
            }
        }
        
        // The prize index label toggle is queued after the move; MoverEnd hides the label again.
        if (ShowPrizeIndexLabel)
        {
            positioner.QueueAnimation(new CardAnimEventTrigger(TogglePrizeSlotIndex), this);
        }

        moverActive = true;
    }

    public void OverrideStartingLayer(int layer)
    {
        savedStartingLayer = options.startingLayer;
        options.startingLayer = layer;
    }

    public void ResetStartingLayer()
    {
        options.startingLayer = savedStartingLayer;
    }

    /// <summary>
    /// Records the card's world (lossy) scale once the animation completes, so cardScale matches
    /// the size the rect produced.
    /// </summary>
    private void SetCardScale(CardTransformAnimation anim, CardPositioner positioner)
    {
        cardScale = positioner.card.transform.lossyScale;
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        if (positioner.card)
        {
            positioner.card.view.HidePrizeIndex();
        }
        
        movedCardPositioner = null;
        moverActive = false;
    }


    public void OverrideAnimationDuration(float overrideDuration)
    {
        savedDuration = options.durationInSeconds;
        options.durationInSeconds = overrideDuration;
    }

    public void ResetAnimationDuration()
    {
        options.durationInSeconds = savedDuration;
    }

    public void OverrideEndingLayer(int endingLayerOverride)
    {
        savedEndingLayer = options.endingLayer;
        options.endingLayer = endingLayerOverride;
    }

    public void ResetEndingLayer()
    {
        options.endingLayer = savedEndingLayer;
    }

    /// <summary>
    /// Runs only between MoverStart and MoverEnd; a starting layer of -1 skips the layer change,
    /// and the move uses the copied options rather than the live ones.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        if (moverActive && updateOnRectTransformDimensionChange)
        {
            if (rectTransformChangedOptions.startingLayer != -1 &&
                movedCardPositioner.gameObject.layer != rectTransformChangedOptions.startingLayer)
            {
                //Downgrade for WHen a card is rotate into the grid before it's supposed to, causing offscreen cards
                movedCardPositioner.gameObject.SetLayerRecursively(rectTransformChangedOptions.startingLayer); //Assume that when a stack expands, we need to be in UI layer
            }

            CardPresetAnimations.QueueMoveToRect(movedCardPositioner, MyRect, this, rectTransformChangedOptions, "ORTDC");
        }
    }


    /// <summary>
    /// Same rect animation with zero duration, giving a snap straight to the final spot.
    /// </summary>
    protected override CardAnimTimed GetInstantAnimToFinalLocation(CardPositioner pos)
    {
        FillRectOptions opts = new FillRectOptions(options);
        opts.durationInSeconds = 0;
        return CardPresetAnimations.GetRectAnimation(pos, MyRect, opts);
    }
}

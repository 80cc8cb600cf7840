/*
 * Holds cards in the fit rect for a short reveal before their next mover takes over, and lays out
 * a batch of two cards up to the grid limit on CardGridHelper's grid. Cards are recorded in
 * arrival order; that index, together with the batch size in numProcessingCards, picks each card's
 * cell and the shared scale. Each card holds one match operation lock from its start until its
 * delay ends or its animations are cancelled. The order list is emptied once every card in the
 * batch has finished processing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A custom mover, drives the fallback animation of other movers, used to precede movers when it needs to reveal a card (draw and trigger skill for example).
/// This will distribute assets between a grid in the mover's rect
/// </summary>
public class CardRevealMover : MultiCardDelayMover, IEndpointPositionOffsetProvider, IEndpointScaleOffsetProvider
{
    [FormerlySerializedAs("cardOffset")]
    [SerializeField]
    private Vector3 rectCardOffset = Vector3.zero;
    [SerializeField]
    private Vector3 worldCardOffset = Vector3.zero;
    [SerializeField]
    private RectTransform fitRect;
    [SerializeField]
    private float baseCardDelay = .5f;
    [SerializeField]
    private float subsequentCardDelay = .2f;

    private List<CardPositioner> orderedAddedCards = new List<CardPositioner>();

    protected override void MoverStart(CardPositioner positioner)
    {
        orderedAddedCards.Add(positioner);
        QueueInitialDelay(positioner, false);
        MonoSingleton<MatchManager>.instance.OpLock.AddLock();
        base.MoverStart(positioner);

        var hasSequence = HasSequence(positioner.LastMoverType);
        if (!hasSequence)
        {
            // Without a sequence, the card animates into fitRect, with its endpoint shifted by
            // this mover's grid offset.
            var fallbackAnim = new CardRectAnimation(fitRect);
            fallbackAnim.adjustEndpointWithOffsetProvidedByMover = true;
            positioner.QueueAnimation(fallbackAnim, this);
        }

        // BeginMovingCard has already counted this card, so with the defaults the first card waits
        // 0.5 + 1 * 0.2 = 0.7 s and the second 0.9 s, which staggers the reveal.
        var delayAnim = new CardAnimDelay(baseCardDelay + numProcessingCards * subsequentCardDelay);
        positioner.QueueAnimation(new CardReparentAnimation(fitRect, true), this);
        positioner.QueueAnimation(delayAnim, this);
        // Fires on cancel too, so the lock added above is released even when the card's animations
        // are stopped.
        positioner.QueueAnimation(new CardAnimEventTrigger(ReleaseRevealOperationLock, triggerOnCancel: true), this);
    }

    public void ForceAllCardsToFinalPosition(List<Card3D> cards)
    {
        foreach (var card in cards)
        {
            card.positioner.StopAllAnimations();
        }

        orderedAddedCards.Clear();
        foreach (var card in cards)
        {
            orderedAddedCards.Add(card.positioner);
        }

        var reflowOptions = new FillRectOptions()
        {
            durationInSeconds = 0f,
            endingLayer = 11,
        };
        foreach (var positioner in orderedAddedCards)
        {
            var anim = CardPresetAnimations.GetRectAnimation(positioner, fitRect, reflowOptions);
            anim.adjustEndpointWithOffsetProvidedByMover = true;
            positioner.QueueAnimation(anim, this);
        }
        // The batch size is set to the card count so that the grid offsets for these cards match
        // the full batch.
        numProcessingCards = cards.Count;
    }
    #region Grid Cell
    /// <summary>
    /// Cards of a batch that fits the grid get their grid cell, in the order they were added;
    /// otherwise every card sits at the rect offset.
    /// </summary>
    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        if (!ShouldUseGrid())
        {
            return rectCardOffset;
        }
        // A card missing from the order list falls back to the first cell.
        int cardIndex = Mathf.Max(0, orderedAddedCards.IndexOf(positioner));
        return rectCardOffset + CardGridHelper.GetOffsetForCard(numProcessingCards, cardIndex, MonoSingleton<MatchManager>.instance.IsLandscapeMatch);
    }

    public Vector3 GetCardScaleOffset(CardPositioner positioner)
    {
        var cardFitScale = CardGridHelper.GetUniformGridScale(numProcessingCards, MonoSingleton<MatchManager>.instance.IsLandscapeMatch);
        return new Vector3(cardFitScale, cardFitScale, cardFitScale);
    }

    private bool ShouldUseGrid()
    {
        return numProcessingCards > 1
            && numProcessingCards <= CardGridUpperLimit;
    }

    /// <summary>
    /// A limit of 9 fills the portrait 3 by 3 grid, and 8 fills the landscape 4 by 2 grid.
    /// </summary>
    public static int CardGridUpperLimit { get { return MonoSingleton<MatchManager>.instance.IsLandscapeMatch ? 8 : 9; } }
    #endregion

    #region Required CardMover Overrides
    protected override void OnAllCardsFinishedProcessing()
    {
        base.OnAllCardsFinishedProcessing();
        orderedAddedCards.Clear();
    }

    private void ReleaseRevealOperationLock(CardPositioner finishedPositioner)
    {
        MonoSingleton<MatchManager>.instance.OpLock.RemoveLock();
    }
    #endregion
}

/*
 * Lays out prize cards across the prizeRegion rectangle, either fanned side by side or piled into
 * a stack, depending on how many cards there are and on their highest card order. MoverStart and
 * MoverEnd keep movedCards and the lowest and highest order bounds current, then call
 * UpdateLayoutMode followed by RecomputeLayoutSettings. Card animations read the resulting mode
 * and spacing back through GetCardPositionOffset and GetCardRotationOffset. In sparse mode a
 * card's slot comes from its own CardOrder; in the other modes it comes from the override index
 * assigned from its list position. Cards that are not revealed are privatized once their animation
 * queue reaches that point.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MatchLogic;
using UnityEngine;

public class PrizeCardMover : MultiCardDelayMover, IEndpointPositionOffsetProvider, IEndpointRotationOffsetProvider
{
    public override bool IsRootMoverForRealOwner => true;

    [SerializeField]
    private RectTransform prizeRegion;
    [SerializeField]
    private float durationInSeconds = 1.0f;
    [SerializeField]
    private int standardSpacingCount = 6;
    [SerializeField]
    private int condensedStackThreshold = 13;
    [SerializeField]
    private float tiltAngleY = 3.0f;
    [SerializeField]
    private float tiltOffsetZ = 0.12f;

    /// <summary>
    /// Cards currently held here. Once sorted by CardOrder, each card's list index becomes its
    /// override order through SetCardOrderOverride.
    /// </summary>
    private List<CardPositioner> movedCards = new List<CardPositioner>();

    /// <summary>
    /// The bounds start at the opposite extremes so that the first card added replaces both. They
    /// return to these values when GetSmallestCardOrder and GetLargestCardOrder run on an empty
    /// list.
    /// </summary>
    private int lowestOrder = int.MaxValue;
    private int highestOrder = int.MinValue;
    /// <summary>
    /// The horizontal step between slots, derived from widthSpan in RecomputeLayoutSettings. It is
    /// 0 in stacked mode.
    /// </summary>
    private float currentSpacing;
    private float widthSpan;
    private float startPos;

    private PrizeLayoutMode currentLayoutMode = PrizeLayoutMode.FANNED_SPARSE;

    public enum PrizeLayoutMode
    {
        FANNED_SPARSE,
        FANNED_DENSE,
        STACKED
    }

    private void Awake()
    {
        UpdateLayoutBoundarySettings();
    }

    private void OnRectTransformDimensionsChange()
    {
        UpdateLayoutBoundarySettings();
    }

    private void UpdateLayoutBoundarySettings()
    {
        // Subtracting one card width keeps both edge cards inside the region. For example, a width
        // of 1000 and a cardWidth of 100 give widthSpan 900 and startPos -450, so card centres run
        // from -450 to 450.
        widthSpan = prizeRegion.rect.width - Card3D.cardWidth;
        startPos = -(widthSpan / 2);
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        if (positioner.CardOrder < lowestOrder)
            lowestOrder = positioner.CardOrder;
        if (positioner.CardOrder > highestOrder)
            highestOrder = positioner.CardOrder;
        bool animateMove = true;

        if (positioner.LastMoverType == MoverType.PrizeCardDisplayOverlay)
        {
            // Card is coming back from being in focus
            positioner.StopAllAnimations();
            // A card returning from the focus overlay waits longer the higher its order, and the
            // wait is capped at maxDelay. It also skips the group refresh at the end, because
            // animateMove is false.
            CardAnimDelay wait = new CardAnimDelay(Mathf.Min(MatchManager.instance.paths.maxDelay, positioner.CardOrder * MatchManager.instance.paths.returnDelay));
            positioner.QueueAnimation(wait, this);
            animateMove = false;
        }
        else if (positioner.LastMoverType != MoverType.PileSelectionSource)
        {
            QueueInitialDelay(positioner, false);
        }

        // The new card takes the next free index (the current count) as its override.
        // RefreshCardPositions later re-sorts the list and reassigns the indices.
        positioner.SetCardOrderOverride(movedCards.Count);
        movedCards.Add(positioner);

        // The mode must be updated first, because RecomputeLayoutSettings picks its divisor by
        // currentLayoutMode.
        UpdateLayoutMode();
        RecomputeLayoutSettings();
        base.MoverStart(positioner);

        // This fallback runs only when the previous mover type has no sequence. The card is
        // reparented, then eased to the slot computed right now.
        if (!HasSequence(positioner.LastMoverType))
        {
            CardAnimTimed anim = new CardAnimTimed();
            anim.easeType = Ease.OutCubic;
            anim.durationInSeconds = durationInSeconds;

            anim.targetTransform.position = GetCardPositionOffset(positioner);
            anim.targetTransform.rotation = GetCardRotationOffset(positioner);
            anim.endingLayer = 10;
            positioner.QueueAnimation(GetParentingAnim(), this);
            positioner.QueueAnimation(anim, this);
        }

        // Hidden cards whose entity ID does not yet start with "PRIVATE" are privatized through an
        // event placed at the end of their queue.
        if (!IsCardRevealed(positioner) && !positioner.card.entityID.StartsWith("PRIVATE"))
        {
           // Make sure the card is privatized after any potential graphic load is done
           positioner.QueueAnimation(new CardAnimEventTrigger(PrivatizeCardAfterAnimSequence, true), this);
        }

        if (animateMove)
        {
            // Passing this card's own order excludes it, so it is not given the short linear move
            // on top of its own animation, while every other card glides to its recomputed slot.
            RefreshCardPositions(positioner.CardOrder, 0.1f);
        }
    }

    public void QueuePrizeFlipAnim(Card3D card)
    {
        // Queues whatever sequence previousMoverSequences holds for this mover's Type onto the
        // card.
        card.positioner.QueueSequence(previousMoverSequences.GetSequence(Type), this);
    }

    private void PrivatizeCardAfterAnimSequence(CardPositioner positioner)
    {
        // A player card when the local client is not player 1, or an opponent card when it is,
        // goes to PRIZES_2. In other words, PRIZES_1 holds the cards of the player-1 side and
        // PRIZES_2 those of the other side.
        BoardPos spot = BoardPos.PRIZES_1;

        if ((positioner.card.playerID == PlayerID.PLAYER && !NetworkMatchController.isPlayer1) || (positioner.card.playerID == PlayerID.OPPONENT && NetworkMatchController.isPlayer1))
        {
              spot = BoardPos.PRIZES_2;
        }

        positioner.card.Privatize(spot);
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        // The card is removed and the remaining cards are re-indexed before the bounds are
        // recomputed. The mode and spacing are updated last, so they reflect only the cards that
        // remain.
        movedCards.Remove(positioner);
        UpdateOrderOverrides();
        lowestOrder = GetSmallestCardOrder();
        highestOrder = GetLargestCardOrder();
        base.MoverEnd(positioner);
        UpdateLayoutMode();
        RecomputeLayoutSettings();
    }

    private void UpdateLayoutMode()
    {
        // With the default threshold of 13 this is 12. A highest order below 12 gives sparse mode;
        // 12 or more with fewer than 13 cards gives dense mode; 13 or more cards gives stacked
        // mode. For example, highestOrder 12 with 8 cards held is dense.
        int denseModeMaximum = condensedStackThreshold - 1;

        var existingMode = currentLayoutMode;
        if (highestOrder < denseModeMaximum)
        {
            currentLayoutMode = PrizeLayoutMode.FANNED_SPARSE;
        }
        else if ((highestOrder >= denseModeMaximum) && (movedCards.Count < condensedStackThreshold))
        {
            currentLayoutMode = PrizeLayoutMode.FANNED_DENSE;
        }
        else
        {
            currentLayoutMode = PrizeLayoutMode.STACKED;
        }

        // Sparse mode positions cards by CardOrder, but the other modes use the override index.
        // When the layout leaves sparse mode, the overrides are therefore rebuilt as a contiguous
        // 0..n-1 run in CardOrder order.
        if ((existingMode == PrizeLayoutMode.FANNED_SPARSE) && (existingMode != currentLayoutMode))
        {
            SortMovedCardsList();
            for (int i = 0; i < movedCards.Count; i++)
            {
                movedCards[i].SetCardOrderOverride(i);
            }
        }
    }

    private int GetLargestCardOrderForSpacing()
    {
        switch (currentLayoutMode)
        {
            case PrizeLayoutMode.FANNED_SPARSE:
                // The divisor is never below standardSpacingCount - 1, which keeps a few cards
                // from spreading across the whole width. For example, widthSpan 900 with highest
                // order 2 gives max(5, 2) = 5, so the spacing is 180.
                return Mathf.Max(standardSpacingCount - 1, highestOrder);
            case PrizeLayoutMode.FANNED_DENSE:
                // Dense mode spaces cards by how many are held rather than by their order, so gaps
                // in the CardOrder values collapse.
                return Mathf.Max(standardSpacingCount - 1, movedCards.Count - 1);
            case PrizeLayoutMode.STACKED:
                // Returning 0 makes RecomputeLayoutSettings set the spacing to 0, so every stacked
                // card shares one x.
                return 0;
            default:
                return 0;
        }
    }

    private int GetLargestCardOrder()
    {
        int maxSoFar = int.MinValue;
        foreach (CardPositioner positioner in movedCards)
        {
            maxSoFar = Mathf.Max(maxSoFar, positioner.CardOrder);
        }
        return maxSoFar;
    }
    
    private int GetSmallestCardOrder()
    {
        int minSoFar = int.MaxValue;
        foreach (CardPositioner positioner in movedCards)
        {
            minSoFar = Mathf.Min(minSoFar, positioner.CardOrder);
        }
        return minSoFar;
    }

    private void RecomputeLayoutSettings()
    {
        int maxOrderForSpacing = GetLargestCardOrderForSpacing();
        // The zero check guards the division, and it is also the path that stacked mode takes.
        currentSpacing = (maxOrderForSpacing == 0) ? 0 : (widthSpan / maxOrderForSpacing);
    }

    private Vector3 GetSlotPosition(int i, bool revealed)
    {
        float z = 0f;

        switch (currentLayoutMode)
        {
            case PrizeLayoutMode.FANNED_SPARSE:
                // In sparse mode the card at lowestOrder lies flat at depth 0 and every other card
                // is pushed back by tiltOffsetZ. This matches the Y tilt that
                // GetCardRotationOffset gives those same cards.
                z = (i == lowestOrder) ? 0f : tiltOffsetZ;
                break;
            case PrizeLayoutMode.FANNED_DENSE:
                // In dense mode, i is the override index, so the first card in sorted order is the
                // one kept flat.
                z = (i == 0) ? 0f : tiltOffsetZ;
                break;
            case PrizeLayoutMode.STACKED:
                // Stacked cards step one card depth further in z per index.
                z = i * Card3D.cardDepth;
                break;
            default:
                break;
        }

        // Revealed cards are shifted one card depth in z relative to hidden cards in the same
        // slot.
        if (revealed)
        {
            // offset revealed cards from unrevealed
            z -= Card3D.cardDepth;
        }

        // For example, startPos -450, spacing 180 and i = 2 give x = -90. Stacked mode ignores
        // startPos, so every card sits at x = 0.
        float x = ((currentLayoutMode == PrizeLayoutMode.STACKED) ? 0f : startPos) + (currentSpacing * i);
        return new Vector3(x, 0f, z);
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        int order = (currentLayoutMode == PrizeLayoutMode.FANNED_SPARSE) ? positioner.CardOrder : positioner.OverriddenOrder;
        return GetSlotPosition(order, IsCardRevealed(positioner));
    }

    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        bool revealed = IsCardRevealed(positioner);

        // The tilt is withheld in stacked mode and for the card whose CardOrder equals
        // lowestOrder. That card is the flat one, matching the z offset that GetSlotPosition gives
        // it.
        Quaternion tiltYRotation = ((currentLayoutMode == PrizeLayoutMode.STACKED)
            || (positioner.CardOrder == lowestOrder))
            ? Quaternion.identity
            : Quaternion.Euler(0f, tiltAngleY, 0f);

        Quaternion revealedRotation = revealed
            ? Quaternion.Euler(0f, 180f, 0f)
            : Quaternion.identity;

        // The Y tilt is applied on top of the 180-degree face-up flip.
        return tiltYRotation * revealedRotation;
    }

    private static bool IsCardRevealed(CardPositioner positioner)
    {
        // A card without cardInfo counts as not revealed.
        return positioner.card.cardInfo?.cardEntity.HasMetaData(MatchLogic.MetaDataKey.REVEALED) ?? false;
    }

    public void RefreshCardPositions(int excludedCardOrder = -1, float duration = 0.1f)
    {
        // Sorting by CardOrder first makes the override indices, the sibling order and the slot
        // order all agree.
        SortMovedCardsList();

        // This doesn't kick off anims for the cards that we're removing since those cards' own MoverEnd updates the list.
        UpdateOrderOverrides();

        // Re-space all prizes after removing one.
        for (int i = 0; i < movedCards.Count; ++i)
        {
            movedCards[i].transform.SetSiblingIndex(i);
            // The default of -1 excludes no card from the re-spacing animation.
            if (movedCards[i].CardOrder != excludedCardOrder)
            {
                movedCards[i].QueueAnimation(GetMovementAnimToFinalPosition(duration), this);
            }
        }
    }

    /// <summary>
    /// These animations carry no fixed target. Their endpoint comes from this mover's position and
    /// rotation offsets when they run, so they land on whatever layout is current at that moment.
    /// </summary>
    private static CardAnimTimed GetMovementAnimToFinalPosition(float duration)
    {
        return new CardAnimTimed()
        {
            easeType = Ease.Linear,
            durationInSeconds = duration,
            adjustEndpointWithOffsetProvidedByMover = true,
            adjustEndpointWithRotationProvidedByMover = true
        };
    }

    private void SortMovedCardsList()
    {
        movedCards.Sort((lhs, rhs) => lhs.CardOrder.CompareTo(rhs.CardOrder));
    }

    private void UpdateOrderOverrides()
    {
        for (int i = 0; i < movedCards.Count; ++i)
        {
            movedCards[i].SetCardOrderOverride(i);
        }
    }

    /// <summary>
    /// This is the instant path, so it runs with zero duration. The privatization happens
    /// immediately instead of waiting for an animation event.
    /// </summary>
    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(GetParentingAnim(), this);
        pos.QueueAnimation(GetMovementAnimToFinalPosition(0), this);
        if (!IsCardRevealed(pos) && !pos.card.entityID.StartsWith("PRIVATE"))
        {
            PrivatizeCardAfterAnimSequence(pos);
        }
    }
}

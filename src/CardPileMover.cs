/*
 * Piles cards under this transform, each placed cardOffset times its arrival index away from the
 * origin. Cards are kept in movedCards in arrival order. Every start and end of a move re-queues
 * the view, parenting and position animations of the whole pile, so the indices stay packed. The
 * same index drives the offset reported to endpoint animations.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardPileMover : CardMover, IEndpointPositionOffsetProvider
{
    private List<CardPositioner> movedCards = new List<CardPositioner>();

    [SerializeField]
    private float duration_s = 0.15f;
    [SerializeField]
    private DG.Tweening.Ease easeType = DG.Tweening.Ease.OutQuint;
    [SerializeField]
    private int cardLayer = -1;
    [SerializeField]
    private Vector3 cardOffset = new Vector3(0, 0, 1);

    [SerializeField]
    private bool hideSidebarWhileHoldingCards = false;

    protected override void MoverStart(CardPositioner positioner)
    {
        // Added before base.MoverStart raises NumMovedCards, so the list and the counter match
        // when UpdateCardPositions runs.
        movedCards.Add(positioner);

        if (MatchManager.instance && hideSidebarWhileHoldingCards)
        {
            MatchManager.instance.MatchInfoSidebar.SetVisibility(false, false);
        }

        base.MoverStart(positioner);
        // A card with a sequence for its previous mover type is left to that sequence.
        if (!HasSequence(positioner.LastMoverType))
        {
            UpdateCardPositions(positioner);
        }
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        if (MatchManager.instance && hideSidebarWhileHoldingCards)
        {
            MatchManager.instance.MatchInfoSidebar.SetVisibility(true, false);
        }

        base.MoverEnd(positioner);
        // base.MoverEnd has already lowered NumMovedCards, so after this removal the loop covers
        // exactly the remaining cards, which close the gap left by the removed one.
        movedCards.Remove(positioner);
        UpdateCardPositions(null);
    }

    private void UpdateCardPositions(CardPositioner newlyMovedCard)
    {
        int totalCards = NumMovedCards;
        for (int i = 0; i < totalCards; i++)
        {
            // The newly moved card keeps the animations base.MoverStart just queued; every other
            // card is stopped and sent to its possibly new index.
            if (newlyMovedCard == null || movedCards[i] != newlyMovedCard)
            {
                movedCards[i].StopAllAnimations();
            }
            var zMove = GetAnimToFinalPosition(duration_s, i);
            movedCards[i].QueueAnimation(new CardAnimViewTransition(viewMode), this);
            movedCards[i].QueueAnimation(GetParentingAnim(), this);
            movedCards[i].QueueAnimation(zMove, this);
            movedCards[i].QueueAnimation(new AwaitViewTransition(), this);
        }
    }

    private CardAnimTimed GetAnimToFinalPosition(float duration, int i)
    {
        return new CardAnimTimed(duration, Space.Self, GetOffsetForIndex(i))
        {
            startingLayer = cardLayer,
            easeType = easeType,
            targetTransform = {parent = transform },
        };
    }

    /// <summary>
    /// With the default (0, 0, 1), the card at index 2 sits at (0, 0, 2).
    /// </summary>
    private Vector3 GetOffsetForIndex(int index)
    {
        return cardOffset * index;
    }

    #region Implement IEndpointPositionOffsetProvider

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        // A card not in the pile gets index -1, one step opposite to the pile direction.
        int cardIndex = movedCards.FindIndex(p => p == positioner);
        return GetOffsetForIndex(cardIndex);
    }
    #endregion


    #region Required CardMover Overrides
    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);

        int cardIndex = movedCards.FindIndex(p => p == pos);
        if (cardIndex >= 0)
        {
            pos.QueueAnimation(new CardAnimViewTransition(viewMode), this);
            pos.QueueAnimation(GetParentingAnim(), this);
            pos.QueueAnimation(GetAnimToFinalPosition(0, cardIndex), this);
        }
    }
    #endregion
}

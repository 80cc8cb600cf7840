/*
 * Keeps a carousel slot's cards as a pile, with the newest card on top at index 0, and moves the
 * slot itself as the carousel scrolls. Each start or end of a move updates cardsInSlot and
 * schedules one end-of-frame sync, which re-queues a rect move with a depth offset for every card.
 * Cards in their first sync use the configured options, and the rest use the sync duration, ease
 * and layer. Private cards are turned and offset in z through the endpoint offset providers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LANNOLIX.Coroutines;
using UnityEngine;

public class CarouselSlotMover : PositionCardInRect, ICarouselSlotUpdateListener, IEndpointRotationOffsetProvider, IEndpointPositionOffsetProvider
{
    [SerializeField]
    private float outOfBoundsDistanceMax = 2;
    [SerializeField]
    private Vector3 disabledOffsetMax = new Vector3(0, 0, 2);
    [SerializeField]
    private Vector3 edgeOffset = Vector3.zero;
    [SerializeField]
    private Vector3 centerOffset = new Vector3(0, 0, -20);

    [SerializeField]
    private float syncDuration = 0.25f;
    [SerializeField]
    private Ease syncEaseType = Ease.OutQuad;
    [SerializeField]
    private int syncLayer = 12;

    private HashSet<Card3D> newlyAddedCards = new HashSet<Card3D>();

    private bool visible = true;
    private readonly List<Card3D> cardsInSlot = new List<Card3D>();

    private static readonly int MaxSlotDepth = 2;
    private static readonly Vector3 UnscaledStackDepthDelta = Vector3.forward * Card3D.cardDepth;

    private Coroutine delayedSyncRoutine;

    public Card3D TopCard
    {
        // Null when the slot is empty.
        get { return cardsInSlot.FirstOrDefault(); }
    }

    public IEnumerable<Card3D> CardsInSlot
    {
        get { return cardsInSlot; }
    }

    public void Setup()
    {
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        newlyAddedCards.Add(positioner.card);
        cardsInSlot.Insert(0, positioner.card);
        base.MoverStart(positioner);

        SyncPositionsAtEndOfFrame();
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        cardsInSlot.Remove(positioner.card);
        base.MoverEnd(positioner);

        SyncPositionsAtEndOfFrame();
    }

    #region IEndpointPositionOffsetProvider Implementation
    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        if (!positioner.card.IsPrivate)
        {
            return Vector3.zero;
        }

        return new Vector3(0, 0, -1.1f);
    }
    #endregion

    #region IEndpointRotationOffsetProvider Implementation
    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        if (!positioner.card.IsPrivate)
        {
            return Quaternion.identity;
        }

        // Private cards are turned 180 degrees about the y axis and, through the position
        // provider, moved 1.1 units toward negative z.
        return Quaternion.Euler(0, 180, 0);
    }
    #endregion

    #region Pile Management
    private void SyncPositionsAtEndOfFrame()
    {
        // Several starts and ends in one frame share a single pending sync, which then sees the
        // final pile.
        if (delayedSyncRoutine != null) return;
        delayedSyncRoutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SyncAtEndOfFrameRoutine());
    }

    private IEnumerator SyncAtEndOfFrameRoutine()
    {
        yield return new WaitForEndOfFrame();

        SyncStackPositions();

        delayedSyncRoutine = null;
    }

    private void SyncStackPositions()
    {
        if (!cardsInSlot.Any()) return;

        for (int i = 0; i < cardsInSlot.Count; i++)
        {
            var card = cardsInSlot[i];
            var newlyAdded = newlyAddedCards.Contains(card);

            // A card counts as newly added only in the first sync after its arrival, because the
            // set is cleared after the loop.
            var duration = newlyAdded ? options.durationInSeconds : syncDuration;
            var ease = newlyAdded ? options.easeType : syncEaseType;
            var offset = options.offset + GetStackOffsetForPileDepth(i);
            var layer = newlyAdded ? options.startingLayer : syncLayer;

            CardPresetAnimations.QueueMoveToRect(card.positioner, MyRect, this, new FillRectOptions(options)
            {
                durationInSeconds = duration,
                easeType = ease,
                offset = offset,
                startingLayer = layer,
                adjustEndpointWithOffsetProvidedByMover = true,
                adjustEndpointWithRotationProvidedByMover = true,
            }, newlyAdded ? "MoveToStackTop" : "StackSync", true);
        }

        newlyAddedCards.Clear();
    }

    private Vector3 GetStackOffsetForPileDepth(int stackIndex)
    {
        if (stackIndex < 0)
        {
            throw new ArgumentException("Top of carousel stack is at 0, and anything below it has a higher index. Negative indices are not supported.");
        }

        // Depth is capped at two cards: indices 0, 1 and 2 or more get 0, 1 and 2 card depths,
        // scaled by the rect's card fit scale.
        return UnscaledStackDepthDelta * MyRect.GetCardFitScale() * Mathf.Min(MaxSlotDepth, stackIndex);
    }
    #endregion

    #region Event Handling
    public virtual void ScrollPositionChanged(float newValue)
    {
        // The ratio is 1 at the carousel centre (0.5), 0 at 0 or 1, and negative beyond those; for
        // example, 1.5 gives -1.
        var offScreenRatio = 1f - Mathf.Abs(newValue - 0.5f) / 0.5f;
        if (visible)
        {
            // Vector3.Lerp clamps t, so values past the ends settle at edgeOffset.
            transform.localPosition = Vector3.Lerp(edgeOffset, centerOffset, offScreenRatio);
        }
        else
        {
            // With a ratio of -1 and the default max of 2, t is 0.5, halfway to disabledOffsetMax.
            // On-screen values give a negative t, which Lerp clamps to edgeOffset.
            var t = Mathf.Min((-offScreenRatio) / outOfBoundsDistanceMax, 1);
            transform.localPosition = Vector3.Lerp(edgeOffset, disabledOffsetMax, t);
        }
    }

    public virtual void VisibilityChanged(bool isOn)
    {
        visible = isOn;
    }
    #endregion

    public bool IsVisible()
    {
        return visible;
    }

    public void PreSlotDeletion()
    {
    }
}

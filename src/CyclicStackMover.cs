/*
 * Keeps card positioners in an ordered stack inside this mover's rect. Index 0 is the front card,
 * and each card behind it sits lower and deeper according to its index. Touch input drives the
 * stack: OnDown records the press point, OnDrag moves only the front card with the finger, and
 * OnUp may rotate the front card to the back before every card is moved to its slot again. When a
 * card becomes the front card, its owned cards are snapped behind it, and once its move finishes
 * they are given this mover. While that move runs, topCardIsInTransition blocks drags and limits
 * refreshes to the front card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class CyclicStackMover : CardRectTransformMover
{
    // card positioner calls start then end
    // any other card positioner calling "start" gets pushed in stack (end of cyclic stack mover)
    // only the last card positioner entered can move the object

    bool moverActive = false;

    /// <summary>
    /// Depth added per stack index to the z offset of each card. With the default, the card at
    /// index 3 sits at 3 * 0.2 = 0.6.
    /// </summary>
    [SerializeField]
    float stackOffsetDepth = 0.2f;

    /// <summary>
    /// Upward screen distance between press and release that must be exceeded before OnUp sends the
    /// front card to the back.
    /// </summary>
    [SerializeField]
    float cycleHeightThreshold = 5.0f;

    /// <summary>
    /// Upward drag distance at which OnDrag reaches full lift. InverseLerp clamps larger drags to
    /// 1.
    /// </summary>
    [SerializeField]
    float maxDragHeight = 5.0f;

    /// <summary>
    /// Sideways drag distance either way that maps to full left or right movement in OnDrag.
    /// </summary>
    [SerializeField]
    float maxDragWidth = 5.0f;

    [SerializeField]
    float maxRotationZ = 5.0f;

    /// <summary>
    /// Local y and x offsets that the front card reaches at full drag.
    /// </summary>
    [SerializeField]
    float maxYpos = 600.0f;

    [SerializeField]
    float maxXpos = 200.0f;

    [SerializeField]
    float firstCardSpeed = 0.2f;

    [SerializeField]
    float backCardsSpeed = 0.2f;

    /// <summary>
    /// Stack order, in which index 0 is the front card. Cards are appended in the order they start
    /// on this mover and are rotated by OnUp and CycleToCardInStack.
    /// </summary>
    List<CardPositioner> positioners = new List<CardPositioner>();

    Vector3 dragStartPos = Vector3.zero;

    Quaternion minRotation;
    Quaternion maxRotation;

    /// <summary>
    /// Front card set when a positioner starts on an empty stack. MoverEnd compares against it to
    /// decide whether owned cards must be returned.
    /// </summary>
    CardPositioner topCard = null;
    bool topCardIsInTransition = false;

    void Awake()
    {
        initScale = Vector3.one;
        // Both rotations are built once here from maxRotationZ. OnDrag slerps from identity toward
        // maxRotation.
        minRotation = Quaternion.Euler(0, 0, maxRotationZ);
        maxRotation = Quaternion.Euler(0, 0, -maxRotationZ);
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        moverActive = true;
        positioner.card.view.HideAttached3DObjects();

        // Update our positioners array
        positioners.Add(positioner);
        // The positioner has just been appended, so this is its stack slot. It is 0 only when the
        // stack was empty before this call, which makes the new card the front card.
        int index = positioners.FindIndex(p => p == positioner);
        bool isSwitchingToTopCard = index == 0;

        if (index == 0)
        {
            topCardIsInTransition = true;
            topCard = positioner;
            // Owned cards are parked behind the front card before it moves. Once its move
            // completes, AssignMoverToAttachedCards hands them this mover.
            SnapChildCardsToBack(positioner.card);
        }

        positioner.StopAllAnimations();

        base.MoverStart(positioner);

        Action<CardTransformAnimation, CardPositioner> onCompletedAction = null;
        // Only the front card gets a completion callback. Cards further back just move to their
        // slots.
        if (isSwitchingToTopCard)
        {
            onCompletedAction = AssignMoverToAttachedCards;
        }

        MoveCardToPositionInStack(positioner, index, onCompletedAction);
    }

    /// <summary>
    /// For each card owned by the parent, clears its animations and queues three steps: a switch to
    /// BIG view, reparenting, and an instant local move to (0, 0, 1) on layer 12, one layer above
    /// the stack's 11. The owned list is copied with ToList so the loop walks a snapshot.
    /// </summary>
    void SnapChildCardsToBack(Card3D parentCard)
    {
        List<Card3D> attachedCards = parentCard.GetOwnedCards().ToList(); // making a copy
        foreach (Card3D card in attachedCards)
        {
            CardAnimViewTransition viewAnim = new CardAnimViewTransition(CardViewMode.BIG, true, true);
            CardAnimTimed timedAnim = new CardAnimTimed();
            timedAnim.space = Space.Self;
            timedAnim.startingLayer = 12;
            timedAnim.endingLayer = 12;
            timedAnim.targetTransform.position = new Vector3(0, 0, 1);
            timedAnim.durationInSeconds = 0;

            card.positioner.StopAllAnimations();
            card.positioner.QueueAnimation(viewAnim, this);
            card.positioner.QueueAnimation(GetParentingAnim(), this);
            card.positioner.QueueAnimation(timedAnim, this);
        }
    }

    /// <summary>
    /// Completion callback for the front card's move. The transition flag is cleared before the
    /// moverActive check, so drags are unblocked even when the stack has emptied. Owned cards get
    /// this mover only if cards are still stacked.
    /// </summary>
    void AssignMoverToAttachedCards(CardTransformAnimation anim, CardPositioner completedPositioner)
    {
        topCardIsInTransition = false;

        if (!moverActive)
        {
            // Our cyclic mover is no longer active, abort processing.
            return;
        }

        // This could happen if this positioner got MoverStarted and MoverEnded in the same frame
        // which for example, happens when the device is rotated and card positioners go through a refresh.
        List<Card3D> attachedCards = completedPositioner.card.GetOwnedCards().ToList();
        foreach (Card3D card in attachedCards)
        {
            card.positioner.SetMover(this);
        }
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        // Worked out before the removal, so it is true only if some other positioner remains.
        // Ending the only card gives false, and a pending AssignMoverToAttachedCards callback then
        // returns early.
        moverActive = positioners.Any(p => p != positioner);

        base.MoverEnd(positioner);

        positioner.card.view.ShowAttached3DObject();

        // Update our positioners array
        positioners.Remove(positioner);

        // End all animations
        positioner.StopAllAnimations();

        // The front card left before its move finished, so its owned cards never received this
        // mover. They are sent back to their owner instead.
        if (positioner == topCard && topCardIsInTransition)
        {
            List<Card3D> attachedCards = topCard.card.GetOwnedCards().ToList();
            foreach (Card3D card in attachedCards)
            {
                card.ReturnToOwner();
            }

            topCardIsInTransition = false;
        }
    }

    public override void Refresh()
    {
        UpdateCardPositions();
    }

    /// <summary>
    /// While the front card is in transition, only its move is queued again, with the callback
    /// reattached so owned cards still get this mover. Otherwise every card is moved to the slot
    /// matching its current index.
    /// </summary>
    void UpdateCardPositions()
    {

        if (topCardIsInTransition)
        {
            MoveCardToPositionInStack(positioners[0], 0, AssignMoverToAttachedCards);
        }
        else
        {
            for (int i = 0; i < positioners.Count; ++i)
            {
                MoveCardToPositionInStack(positioners[i], i);
            }
        }
    }

    public bool canInteract { get; }

    public void OnDown(TouchInfo info)
    {
        dragStartPos = info.touchPosScreen;
    }

    public void OnUp(TouchInfo info)
    {
        if (positioners.Count == 0)
        {
            return;
        }

        // Only an upward drag beyond the threshold cycles the stack. For example, with a threshold
        // of 5, pressing at y 100 and releasing at y 110 moves the front card to the back. In
        // every case UpdateCardPositions runs next, so a card moved by OnDrag snaps back into a
        // slot.
        if ((info.touchPosScreen.y - dragStartPos.y) > cycleHeightThreshold)
        {
            positioners.Add(positioners[0]);
            positioners.RemoveAt(0);
        }

        UpdateCardPositions();
    }

    /// <summary>
    /// Rotates the list left until the given card is at index 0 and keeps everyone else's relative
    /// order: [A, B, C, D] with C becomes [C, D, A, B]. A card not in the list gives -1, so the
    /// loop is skipped and cards are only repositioned.
    /// </summary>
    public void CycleToCardInStack(CardPositioner card)
    {
        int i = positioners.FindIndex(c => c == card);
        for (; i > 0; --i)
        {
            positioners.Add(positioners[0]);
            positioners.RemoveAt(0);
        }

        UpdateCardPositions();
    }

    /// <summary>
    /// With the defaults (5 height, 5 width, 200 x, 600 y), a delta of (2.5, 2.5) gives ratio 0.5.
    /// The horizontal value goes 0.75, then 0.25, then 0.5, and scaled by the ratio becomes 0.25.
    /// The card moves to x 50 and y 300 and turns a quarter of the way toward maxRotation. Because
    /// the horizontal value is scaled by ratio, a level or downward drag moves nothing.
    /// </summary>
    public void OnDrag(TouchInfo info)
    {
        if (topCardIsInTransition)
        {
            return;
        }

        Vector3 delta = info.touchPosScreen - dragStartPos;
        var ratio = Mathf.InverseLerp(0.0f, maxDragHeight, delta.y);
        var horizontalNormalized = Mathf.InverseLerp(-maxDragWidth, maxDragWidth, delta.x);
        horizontalNormalized -= 0.5f;
        horizontalNormalized *= 2.0f;

        if (horizontalNormalized < -1.0f)
        {
            horizontalNormalized = -1.0f;
        }
        else if (horizontalNormalized > 1.0f)
        {
            horizontalNormalized = 1.0f;
        }

        horizontalNormalized *= ratio;

        float xpos = Mathf.LerpUnclamped(0, maxXpos, horizontalNormalized);

        float ypos = ratio * maxYpos;


        Quaternion rot = Quaternion.SlerpUnclamped(Quaternion.identity, maxRotation, horizontalNormalized);

        // The front card follows the drag only when at least two cards are stacked, so a single
        // card stays in place.
        if (this.positioners != null && this.positioners.Count > 1)
        {
            positioners[0].SetLocalTransform(new Vector3(xpos, ypos, 0.0f), rot, positioners[0].transform.localScale);
        }
    }

    /// <summary>
    /// The front card gets zero offset and firstCardSpeed. Every other card drops 80 and goes
    /// deeper by its index at backCardsSpeed: index 2 with the default depth gives (0, -80, 0.4).
    /// All cards use layer 11.
    /// </summary>
    void MoveCardToPositionInStack(CardPositioner positioner, int cardIndex, Action<CardTransformAnimation, CardPositioner> animComplete = null)
    {
        FillRectOptions options = new FillRectOptions();
        options.durationInSeconds = cardIndex == 0 ? firstCardSpeed : backCardsSpeed;
        options.offset = new Vector3(0, cardIndex == 0 ? 0 : -80, cardIndex * stackOffsetDepth);
        options.startingLayer = 11;
        options.endingLayer = 11;
        options.onCompleteAction = animComplete;

        CardPresetAnimations.QueueMoveToRect(positioner, this.MyRect, this, options);
    }

    public void OnEnter(TouchInfo info)
    {
        // This mover does not process enter and hover events yet.
    }

    public void OnExit(TouchInfo info)
    {
        // This mover does not process enter and hover events yet.
    }

    /// <summary>
    /// Unity calls this when the rect's size changes. Cards are laid out again only while some are
    /// stacked.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        if (moverActive)
        {
            this.Refresh();
        }
    }

    /// <summary>
    /// Uses the same slot offsets as MoveCardToPositionInStack but zero duration, so the card jumps
    /// straight to its final place in the stack.
    /// </summary>
    protected override CardAnimTimed GetInstantAnimToFinalLocation(CardPositioner pos)
    {
        int index = positioners.FindIndex(p => p == pos);
        FillRectOptions options = new FillRectOptions()
        {
            durationInSeconds = 0,
            offset = new Vector3(0, index == 0 ? 0 : -80, index * stackOffsetDepth),
            startingLayer = 11,
            endingLayer = 11,
        };

        return CardPresetAnimations.GetRectAnimation(pos, MyRect, options);
    }
}

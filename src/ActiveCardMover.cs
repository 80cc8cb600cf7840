/*
 * Places a card in the active slot as an enlarged view, and scales the slot itself while the card
 * in it is pressed. MoverStart leaves the card alone when a sequence exists for its previous mover
 * type. Otherwise it switches the card to the big view, reparents it, and tweens it to the offset
 * and rotation fields. One coroutine handle holds the press state, so a second press cannot start
 * a second pressed animation.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class ActiveCardMover : CardMover, ICardInteractionAnimationTrigger
{
    protected Quaternion targetRotation = Quaternion.identity;
    protected Vector3 positionOffset = Vector3.zero;
    [SerializeField] private float durationInSeconds = 0.25f;
    [SerializeField] private Ease easing = Ease.Linear;

    [SerializeField] private AnimationClip tableRevealClip;

    private Card3D activeCard;
    private Coroutine pressedAnim;
    private Boolean isPressed = false;

    public override bool IsRootMoverForRealOwner => true;

    private void Awake()
    {
        initScale = transform.localScale;
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);

        // When HasSequence is true for the card's last mover type, nothing is queued here and the
        // card's movement is left to that sequence.
        if (!HasSequence(positioner.LastMoverType))
        {
            activeCard = positioner.card;
            activeCard.view.TransitionToBigCard(activeCard.cardInfo, false, true);
            CardAnimTimed animToFinalPosition = GetAnimToFinalPosition(durationInSeconds);
            positioner.QueueAnimation(GetParentingAnim(), this);
            positioner.QueueAnimation(animToFinalPosition, this);
        }
    }

    private CardAnimTimed GetAnimToFinalPosition(float duration)
    {
        // The scale is Vector3.one in the slot's local space, and layer 10 is applied when the
        // tween ends.
        return new CardAnimTimed(duration, Space.Self, positionOffset, targetRotation, Vector3.one)
        {
            endingLayer = 10,
            easeType = easing
        };
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        activeCard = null;
        base.MoverEnd(positioner);
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(GetParentingAnim(), this);
        // The instant path queues the big-view switch as an animation, while MoverStart calls the
        // view directly before queuing.
        pos.QueueAnimation(new CardAnimViewTransition(CardViewMode.BIG, true, true), this);
        pos.QueueAnimation(GetAnimToFinalPosition(0f), this);
    }

    public void Reveal(CardPositioner positioner)
    {
        // The rotation is reset first, so any later final-position animation from this mover uses
        // the identity rotation.
        targetRotation = Quaternion.identity;
        EnqueueShadowDisable(positioner);
        CardPresetAnimations.AnimateTableReveal(positioner, this, tableRevealClip);
        EnqueueShadowEnable(positioner);
    }

    public void CardPressed(Card3D card)
    {
        isPressed = true;
        // A pressed animation that is still running is kept; a repeat press only sets the flag.
        if (pressedAnim is object)
        {
            return;
        }

        pressedAnim = StartCoroutine(CardPresetAnimations.SlotIsPressedAnim(transform, initScale, () =>
        {
            SetPressedToNull();
        }));
    }

    public void CardUnPressed(Card3D card)
    {
        if (pressedAnim is object)
        {
            // The pressed coroutine is stopped before the unpressed one starts, so the two never
            // write the slot's scale in the same frames.
            StopCoroutine(pressedAnim);
            SetPressedToNull();
        }

        StartCoroutine(CardPresetAnimations.SlotUnPressedAnim(transform, initScale, () =>
        {
            SetPressedToNull();
        }));
    }

    public void InvalidSelection(Card3D card) { }

    public void CardReleased(Card3D card)
    {
        isPressed = false;
        CardUnPressed(card);
    }

    private void SetPressedToNull()
    {
        pressedAnim = null;
    }
}

/*
 * Holds one bench card and places it at this slot's local origin; BenchController creates slots,
 * finds them through MovedCard and moves them with SetTransform. Entering queues a view
 * transition, reparenting and a 0.3 second move unless a sequence exists for the previous mover
 * type. Press and release run lift and return coroutines, with isPressed and pressedAnim keeping a
 * second press from starting while one is active.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BenchSlot : CardMover, ICardInteractionAnimationTrigger
{
    protected override void MoverStart(CardPositioner positioner)
    {
        MovedCard = positioner.card;
        base.MoverStart(positioner);
        if (!HasSequence(positioner.LastMoverType))
        {
            var viewModeTransition = new CardAnimViewTransition(CardViewMode.BIG, true, true);
            viewModeTransition.getViewModeFromMover = true;
            positioner.QueueAnimation(viewModeTransition, this);
            positioner.QueueAnimation(GetParentingAnim(), this);
            // Eases in over 0.3 seconds to the local origin with targetRot and unit scale,
            // starting on layer 10.
            CardAnimTimed anim = GetAnimToFinalPosition(0.3f);
            positioner.QueueAnimation(anim, this);
        }
    }

    private CardAnimTimed GetAnimToFinalPosition(float animDuration)
    {
        return new CardAnimTimed(animDuration, Space.Self, Vector3.zero, targetRot, Vector3.one)
        {
            startingLayer = 10,
            easeType = Ease.InQuad
        };
    }

    protected Quaternion targetRot = Quaternion.identity;

    public override bool IsRootMoverForRealOwner { get { return true; } }
    public Card3D MovedCard { get; private set; }

    private void Awake()
    {
        // SetTransform later replaces this with the layout scale, which the press animations scale
        // from.
        initScale = transform.localScale;
    }

    bool initialized = false;
    public void SetTransform(Vector3 localPos, Vector3 localScale)
    {
        initScale = localScale;
        // The first call snaps so a new slot does not tween in from its spawn transform; later
        // calls tween over 0.2 seconds.
        if (initialized)
        {
            transform.DOLocalMove(localPos, 0.2f);
            transform.DOScale(localScale, 0.2f);
        }
        else
        {
            transform.localPosition = localPos;
            transform.localScale = localScale;
            initialized = true;
        }
    }

    [NonSerialized]
    public AnimationClip flipClip;
    public void Reveal(Card3D card)
    {
        if (MovedCard == card)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.flipCardAudio);
            CardPositioner positioner = card.positioner;
            // The shadow is disabled before the reveal animation is queued and enabled after it.
            EnqueueShadowDisable(positioner);
            CardPresetAnimations.AnimateTableReveal(positioner, this, flipClip);
            EnqueueShadowEnable(positioner);
        }
    }

    #region Input on Pressed Cards
    private Coroutine pressedAnim; // Any of the lift/return animations
    bool isPressed = false;
    public void CardPressed(Card3D card)
    {
        // A second press is ignored while pressed or while an earlier press animation is still
        // running.
        if (isPressed)
            return;
        if (pressedAnim != null)
            return;

        isPressed = true;
        pressedAnim = StartCoroutine(CardPresetAnimations.SlotIsPressedAnim(transform, initScale, SetPressedToNull));
    }
    public void CardUnPressed(Card3D card)
    {
        if (!isPressed)
            return;

        // A running press animation is stopped and its handle cleared before the return animation
        // starts; that return coroutine is not stored, so a new press can begin while it plays.
        if (pressedAnim != null)
        {
            StopCoroutine(pressedAnim);
            SetPressedToNull();
        }

        isPressed = false;
        StartCoroutine(CardPresetAnimations.SlotUnPressedAnim(transform, initScale, SetPressedToNull));
    }
    public void InvalidSelection(Card3D card)
    {
    }
    public void CardReleased(Card3D card)
    {
        CardUnPressed(card);
    }
    private void SetPressedToNull()
    {
        pressedAnim = null; // Bad form for lack of a listener on coroutine done
    }
    #endregion

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        // After the base step, reparenting, a view transition to viewMode and a zero-length move
        // are queued so the card lands at once.
        pos.QueueAnimation(GetParentingAnim(), this);
        pos.QueueAnimation(new CardAnimViewTransition(viewMode, true, true), this);
        pos.QueueAnimation(GetAnimToFinalPosition(0f), this);
    }
}

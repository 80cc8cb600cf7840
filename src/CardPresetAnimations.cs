/*
 * Builds and queues sequences of card animation steps on a CardPositioner, and runs coroutine
 * tweens on hand and board slot transforms. The queue builders stack reparent, timed and rect-fit
 * steps, reading durations, eases and scale factors from MatchManager.instance.paths, so most of
 * them need that instance to exist. ReturnFromBigCard stores its target rect in the static
 * parentRect, and QueueReturnFromBigCardComplete fits the card back into that rect, so those two
 * calls share state. The slot coroutines lerp scale, position or pivot each frame by
 * Time.smoothDeltaTime, then snap to the exact end value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using UnityEngine;

public static class CardPresetAnimations
{
    /// <summary>
    /// Shared by ReturnFromBigCard and QueueReturnFromBigCardComplete; each call to
    /// ReturnFromBigCard overwrites it.
    /// </summary>
    private static RectTransform parentRect;

    /// <summary>
    /// Queues the reveal clip on layer 10 in local space, then an event step that shows the card's
    /// maximum health once the queue reaches it.
    /// </summary>
    public static void AnimateTableReveal(CardPositioner positioner, CardMover mover, AnimationClip revealClip)
    {
        var clip = new CardAnimClip(revealClip);
        clip.startingLayer = 10;
        clip.AnimReferenceName = "ATR";
        clip.space = Space.Self;

        positioner.QueueAnimation(clip, mover);

        var eventTrigger = new CardAnimEventTrigger(
            new CardAnimEventTrigger.CardAnimEvent((pos) => { pos.card.health.ShowMaxHealth(); }), false);

        eventTrigger.AnimReferenceName = "ShowHpBarEvt";

        positioner.QueueAnimation(eventTrigger, mover);
    }

    /// <summary>
    /// Extension method that fits the card into fitRect, instantly by default because
    /// InstantCenterFill has zero duration. In a landscape match, a card whose last mover was a
    /// discard pile, a prize slot or the lost zone is first detached and shrunk to zero scale by a
    /// 0.2 s world-space tween, and only then reparented and fitted.
    /// </summary>
    public static void QueueMoveToRect(this CardPositioner positioner, RectTransform fitRect, CardMover mover,
        FillRectOptions options = null, string nameAdd = null, bool forceStopAllAnims = true)
    {
        if (options == null)
        {
            options = FillRectOptions.InstantCenterFill;
        }

        if (forceStopAllAnims)
        {
            positioner.StopAllAnimations();
        }

        // Created first but queued last, after the optional shrink steps, and it keeps the world
        // position while reparenting.
        var reparent = new CardReparentAnimation(fitRect, true);

        if (MatchManager.instance && MatchManager.instance.IsLandscapeMatch)
        {
            var toThisLocation = new CardAnimTimed();
            toThisLocation.easeType = Ease.InCubic;
            toThisLocation.space = Space.World;
            toThisLocation.durationInSeconds = 0.2f;
            toThisLocation.isTransformAnOffset = true;

            bool useToThisLocationAnimation = true;
            if (positioner.LastMoverType == MoverType.DiscardPile
                || positioner.LastMoverType == MoverType.OppoDiscardPile)
            {
                // Discard piles rise 1.5 on Y, turn 20 degrees about Y and shrink to zero. Prize
                // slots do the same without the turn, and the lost zone only shrinks.
                toThisLocation.targetTransform.position = new Vector3(0f, 1.5f, 0f);
                toThisLocation.targetTransform.rotation = Quaternion.Euler(0f, 20.0f, 0f);
                toThisLocation.targetTransform.scale = Vector3.zero;
            }
            else if (positioner.LastMoverType == MoverType.PrizeCardBoard
                || positioner.LastMoverType == MoverType.OppoPrizeCardSlot)
            {
                toThisLocation.targetTransform.position = new Vector3(0f, 1.5f, 0f);
                toThisLocation.targetTransform.rotation = Quaternion.identity;
                toThisLocation.targetTransform.scale = Vector3.zero;
            }
            else if (positioner.LastMoverType == MoverType.LostZone)
            {
                toThisLocation.isTransformAnOffset = true;
                toThisLocation.targetTransform.position = new Vector3(0f, 0f, 0f);
                toThisLocation.targetTransform.rotation = Quaternion.identity;
                toThisLocation.targetTransform.scale = Vector3.zero;
            }
            else
            {
                // Any other previous mover skips the shrink, so only the reparent and the rect fit
                // are queued.
                useToThisLocationAnimation = false;
            }
            
            if (useToThisLocationAnimation)
            {
                // Queue order here is detach to no parent, then shrink, then the reparent and rect
                // fit queued below.
                positioner.QueueAnimation(CardReparentAnimation.ToNull(), mover);
                positioner.QueueAnimation(toThisLocation, mover);
            }
        }
        
        positioner.QueueAnimation(reparent, mover);
        positioner.QueueAnimation(GetRectAnimation(positioner, fitRect, options, nameAdd), mover);
    }

    /// <summary>
    /// Without a MatchManager it falls back to QueueMoveToRect with the same options. Otherwise it
    /// reparents to fitRect and queues three timed scale steps: overshoot to fit scale times
    /// scaleOvershootBC, undershoot to fit scale times scaleUndershootBG, then settle at the fit
    /// scale. Only the first step takes the start layer and the duration from options, and only the
    /// last takes the ending layer.
    /// </summary>
    public static void PositionInRectWithBounce(CardPositioner positioner, CardMover mover, RectTransform fitRect,
        FillRectOptions options)
    {
        if (MatchManager.instance == null)
        {
            QueueMoveToRect(positioner, fitRect, mover, options);
            return;
        }
        
        positioner.StopAllAnimations();
        var scaleMultiplier = fitRect.GetCardFitScale();
        positioner.QueueAnimation(new CardReparentAnimation(fitRect), mover);

        var toOvershoot = new CardAnimTimed();
        toOvershoot.easeType = MatchManager.instance.paths.easeToBC;
        toOvershoot.durationInSeconds = options.durationInSeconds;
        toOvershoot.targetTransform.rotation = Quaternion.identity;
        toOvershoot.targetTransform.scale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier) *
                                            MatchManager.instance.paths.scaleOvershootBC;
        // Z is clamped to at least 1. For example, a fit scale of 0.5 with an overshoot of 1.1
        // gives (0.55, 0.55, 1).
        if (toOvershoot.targetTransform.scale.z < 1f)
            toOvershoot.targetTransform.scale.z = 1f;
        toOvershoot.startingLayer = options.startingLayer;
        toOvershoot.adjustEndpointWithOffsetProvidedByMover = options.adjustEndpointWithOffsetProvidedByMover;
        toOvershoot.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(toOvershoot, mover);

        var toUndershoot = new CardAnimTimed();
        toUndershoot.easeType = MatchManager.instance.paths.easeBounceInBC;
        toUndershoot.durationInSeconds = MatchManager.instance.paths.durationBounceInBC;
        toUndershoot.targetTransform.scale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier) *
                                             MatchManager.instance.paths.scaleUndershootBG;
        if (toUndershoot.targetTransform.scale.z < 1f)
            toUndershoot.targetTransform.scale.z = 1f;
        toUndershoot.adjustEndpointWithOffsetProvidedByMover = options.adjustEndpointWithOffsetProvidedByMover;
        toUndershoot.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(toUndershoot, mover);

        var toResult = new CardAnimTimed();
        toResult.easeType = MatchManager.instance.paths.easeBounceOutBC;
        toResult.durationInSeconds = MatchManager.instance.paths.durationBounceOutBC;
        // The final Z is max(fit scale, 1), the same clamp as above but with no multiplier.
        toResult.targetTransform.scale = new Vector3(scaleMultiplier, scaleMultiplier,
            Mathf.Max(scaleMultiplier, 1f));
        toResult.endingLayer = options.endingLayer;
        toResult.adjustEndpointWithOffsetProvidedByMover = options.adjustEndpointWithOffsetProvidedByMover;
        toResult.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(toResult, mover);
    }

    /// <summary>
    /// Same three-step bounce as PositionInRectWithBounce, but built from CardRectAnimation steps.
    /// Each of those reparents to fitRect and reads the fit scale when it plays, and waits while
    /// that scale is still zero. This method reads MatchManager.instance directly, so it needs a
    /// running match. It also queues behind whatever the positioner already holds.
    /// </summary>
    public static void QueuePositionInRectWithBounce(CardPositioner positioner, CardMover mover, RectTransform fitRect,
        FillRectOptions options)
    {
        var toOvershoot =
            new CardRectAnimation(fitRect, MatchManager.instance.paths.scaleOvershootBC);
        toOvershoot.durationInSeconds = options.durationInSeconds;
        toOvershoot.easeType = MatchManager.instance.paths.easeToBC;
        toOvershoot.startingLayer = options.startingLayer;
        toOvershoot.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;

        var toUndershoot =
            new CardRectAnimation(fitRect, MatchManager.instance.paths.scaleUndershootBG);
        toUndershoot.easeType = MatchManager.instance.paths.easeBounceInBC;
        toUndershoot.durationInSeconds = MatchManager.instance.paths.durationBounceInBC;
        toUndershoot.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;

        // A multiplier of 1 leaves the card at the exact fit scale.
        var toResult = new CardRectAnimation(fitRect, 1f);
        toResult.easeType = MatchManager.instance.paths.easeBounceOutBC;
        toResult.durationInSeconds = MatchManager.instance.paths.durationBounceOutBC;
        toResult.endingLayer = options.endingLayer ;
        toResult.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(toOvershoot, mover);
        positioner.QueueAnimation(toUndershoot, mover);
        positioner.QueueAnimation(toResult, mover);
    }

    /// <summary>
    /// Reparents to mTransform keeping the world position, then tweens to position over 0.1 s with
    /// OutCubic, starting on the given layer.
    /// </summary>
    public static void QueueSnapCardToPosition(CardPositioner positioner, CardMover mover, Transform mTransform,
        Vector3 position,
        int layer)
    {
        positioner.QueueAnimation(new CardReparentAnimation(mTransform, true), mover);

        var toPosition = new CardAnimTimed();
        toPosition.durationInSeconds = 0.1f;
        toPosition.startingLayer = layer;
        toPosition.easeType = Ease.OutCubic;
        toPosition.targetTransform.position = position;

        positioner.QueueAnimation(toPosition, mover);
    }

    /// <summary>
    /// Detaches the card while keeping its world pose, then tweens it in world space to the parent
    /// rect's position and rotation at cardinitScale, with Z forced to 1. After that it queues a
    /// short rect fit back into the same rect.
    /// </summary>
    public static void ReturnFromBigCard(CardPositioner positioner, CardMover mover, RectTransform parentTrans,
        Vector3 cardinitScale,
        int endingLayer = -1)
    {
        positioner.StopAllAnimations();

        // Has to be set before QueueReturnFromBigCardComplete runs below, because that method
        // reads it.
        parentRect = parentTrans;

        positioner.SetParent(null, true);

        cardinitScale.z = 1f;

        var toResult = new CardAnimTimed();
        toResult.easeType = MatchManager.instance.paths.easeToReturnBC;
        toResult.space = Space.World;
        toResult.targetTransform.position = parentTrans.position;
        toResult.targetTransform.rotation = parentTrans.rotation;
        toResult.targetTransform.scale = cardinitScale;
        toResult.durationInSeconds = MatchManager.instance.paths.durationToReturnBC;
        toResult.endingLayer = endingLayer;

        positioner.QueueAnimation(toResult, mover);

        QueueReturnFromBigCardComplete(positioner, mover);
    }

    /// <summary>
    /// Builds the closing 0.1 s OutCubic fit into the rect stored by ReturnFromBigCard, named "RECT
    /// BigCardReturnComplete".
    /// </summary>
    private static void QueueReturnFromBigCardComplete(CardPositioner positioner, CardMover mover)
    {
        var options = new FillRectOptions();
        options.easeType = Ease.OutCubic;
        options.durationInSeconds = 0.1f;

        positioner.QueueAnimation(GetRectAnimation(positioner, parentRect, options, "BigCardReturnComplete"),
            mover);
    }

    /// <summary>
    /// Used for animating a card that's moved from a card stack as in (playing a card from the hand)
    /// </summary>
    /// <param name="positioner"></param>
    /// <param name="mover"></param>
    /// <param name="fitRect"></param>
    public static void PlayCardToUISlot(CardPositioner positioner, CardMover mover, RectTransform fitRect,
        FillRectOptions opt)
    {
        // init_scale keeps Z at least 1; a fit scale of 0.8 gives (0.8, 0.8, 1).
        var scaleMultiplier = fitRect.GetCardFitScale();
        var init_scale = new Vector3(scaleMultiplier, scaleMultiplier, Mathf.Max(scaleMultiplier, 1f));

        positioner.QueueAnimation(new CardReparentAnimation(fitRect), mover);

        var toResult = new CardAnimTimed();
        toResult.startingLayer = opt.startingLayer;
        toResult.easeType = MatchManager.instance.paths.easeToBoard;
        toResult.targetTransform.position = fitRect.position;
        // First step: move onto the rect while scaling to init_scale times scaleOffset.
        var scaleOffset = init_scale * MatchManager.instance.paths.scaleOffset;
        scaleOffset.z = Mathf.Max(scaleOffset.z, 1f);
        toResult.targetTransform.scale = scaleOffset;
        
        toResult.durationInSeconds = MatchManager.instance.paths.durationToBoard;
        toResult.adjustEndpointWithOffsetProvidedByMover = opt.adjustEndpointWithOffsetProvidedByMover;
        toResult.adjustEndpointWithRotationProvidedByMover = opt.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(toResult, mover);

        var undershoot = new CardAnimTimed();
        undershoot.durationInSeconds = MatchManager.instance.paths.durationBounceOut;
        undershoot.easeType = MatchManager.instance.paths.easeBounceOut;
        // The bounce goes past the fit scale. With scaleOffset 0.9 and scaleOffsetBounceBackPct
        // 0.5, the factor is 1 + 0.1 × 0.5 = 1.05 times init_scale.
        scaleOffset = init_scale * (1f + ((1f - MatchManager.instance.paths.scaleOffset) *
                                          MatchManager.instance.paths.scaleOffsetBounceBackPct));
        scaleOffset.z = Mathf.Max(scaleOffset.z, 1f);
        undershoot.targetTransform.scale = scaleOffset;
        undershoot.adjustEndpointWithOffsetProvidedByMover = opt.adjustEndpointWithOffsetProvidedByMover;
        undershoot.adjustEndpointWithRotationProvidedByMover = opt.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(undershoot, mover);

        var bounce = new CardAnimTimed();
        bounce.durationInSeconds = MatchManager.instance.paths.durationBounceIn;
        bounce.easeType = MatchManager.instance.paths.easeBounceIn;
        bounce.targetTransform.scale = init_scale;
        // The caller's completion action is attached to this last step, where the card settles at
        // init_scale.
        bounce.OnComplete = opt.onCompleteAction;
        bounce.endingLayer = opt.endingLayer;
        bounce.adjustEndpointWithOffsetProvidedByMover = opt.adjustEndpointWithOffsetProvidedByMover;
        bounce.adjustEndpointWithRotationProvidedByMover = opt.adjustEndpointWithRotationProvidedByMover;

        positioner.QueueAnimation(bounce, mover);
    }

    /// <summary>
    /// Scales a slot from its current scale toward initScale × pressScaleOffset, with Z fixed at 1,
    /// following pressInCurve through a clamped lerp. It then snaps to the end scale and calls
    /// onAnimComplete if one was given.
    /// </summary>
    public static IEnumerator SlotIsPressedAnim(Transform slotTrans, Vector3 initScale, Action onAnimComplete)
    {
        var duration = MatchManager.instance.paths.pressDuration;
        var startScale = slotTrans.localScale;
        var endScale = initScale * MatchManager.instance.paths.pressScaleOffset;
        endScale.z = 1f;
        var pressCurve = MatchManager.instance.paths.pressInCurve;

        // If duration is 0 or less, the loop body never runs and the slot snaps straight to
        // endScale; the same holds for every loop below.
        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotTrans.localScale = Vector3.Lerp(startScale, endScale, pressCurve.Evaluate(progress));

            yield return null;
        }

        slotTrans.localScale = endScale;

        if (onAnimComplete != null)
            onAnimComplete();
    }
    
    /// <summary>
    /// Same steps as SlotIsPressedAnim.
    /// </summary>
    public static IEnumerator SlotIsPressedAnimUI(Transform slotTrans, Vector3 initScale, Action onAnimComplete)
    {
        var duration = MatchManager.instance.paths.pressDuration;
        var startScale = slotTrans.localScale;
        var endScale = initScale * MatchManager.instance.paths.pressScaleOffset;
        endScale.z = 1f;
        var pressCurve = MatchManager.instance.paths.pressInCurve;

        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotTrans.localScale = Vector3.Lerp(startScale, endScale, pressCurve.Evaluate(progress));

            yield return null;
        }

        slotTrans.localScale = endScale;

        if (onAnimComplete != null)
            onAnimComplete();
    }

    /// <summary>
    /// Returns the slot to initScale with Z at 1. LerpUnclamped lets unpressCurve values beyond 0
    /// to 1 push the scale past either end before the final snap.
    /// </summary>
    public static IEnumerator SlotUnPressedAnim(Transform slotTrans, Vector3 initScale, Action onAnimComplete = null)
    {
        var duration = MatchManager.instance.paths.unpressDuration;
        var startScale = slotTrans.localScale;
        var endScale = initScale;
        endScale.z = 1f;
        var unpressCurve = MatchManager.instance.paths.unpressCurve;

        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotTrans.localScale = Vector3.LerpUnclamped(startScale, endScale, unpressCurve.Evaluate(progress));

            yield return null;
        }

        slotTrans.localScale = endScale;

        if (onAnimComplete != null)
            onAnimComplete();
    }
    
    /// <summary>
    /// Same steps as SlotUnPressedAnim, on a RectTransform, with onAnimComplete as a required
    /// parameter.
    /// </summary>
    public static IEnumerator SlotUnPressedAnimUI(RectTransform slotTrans, Vector3 initScale, Action onAnimComplete)
    {
        var duration = MatchManager.instance.paths.unpressDuration;
        var startScale = slotTrans.localScale;
        var endScale = initScale;
        endScale.z = 1f;
        var unpressCurve = MatchManager.instance.paths.unpressCurve;

        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotTrans.localScale = Vector3.LerpUnclamped(startScale, endScale, unpressCurve.Evaluate(progress));

            yield return null;
        }

        slotTrans.localScale = endScale;

        if (onAnimComplete != null)
            onAnimComplete();
    }


    /// <summary>
    /// Shakes the slot along local X by invalidXPivotOffset × curve value, divided by scaleFactor,
    /// so a scaleFactor of 2 halves the offset. It ends at local position zero, not at the position
    /// it started from.
    /// </summary>
    public static IEnumerator InvalidSelectionSlot(Transform slotT, float scaleFactor, Action onAnimComplete)
    {
        var offset = MatchManager.instance.paths.invalidXPivotOffset;
        var duration = MatchManager.instance.paths.durationInvalid;
        var curve = MatchManager.instance.paths.invalidCurve;

        scaleFactor = 1f / scaleFactor;

        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;
            slotT.localPosition = new Vector3(offset * curve.Evaluate(progress) * scaleFactor, 0, 0);

            yield return null;
        }

        slotT.localPosition = Vector3.zero;

        if (onAnimComplete != null)
            onAnimComplete();
    }
    
    /// <summary>
    /// UI form of the shake: it moves the pivot X around 0.5 instead of the position, and resets
    /// the pivot to 0.5 at the end.
    /// </summary>
    public static IEnumerator InvalidSelectionSlotUI(RectTransform slotT, Action onAnimComplete)
    {
        var offset = MatchManager.instance.paths.invalidXPivotOffset;
        var duration = MatchManager.instance.paths.durationInvalid;
        var curve = MatchManager.instance.paths.invalidCurve;

        const float startXPiv = 0.5f;
        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;
            slotT.SetPivotX(startXPiv + offset * curve.Evaluate(progress));

            yield return null;
        }

        slotT.SetPivotX(startXPiv);

        if (onAnimComplete != null)
            onAnimComplete();
    }

    /// <summary>
    /// Shrinks the slot linearly to zero X and Y over half of cardSlotTransDuration, keeping Z at
    /// 1.
    /// </summary>
    public static IEnumerator SlotHideAnim(RectTransform slotTrans)
    {
        var duration = MatchManager.instance.paths.cardSlotTransDuration * 0.5f;
        var startScale = slotTrans.localScale;
        startScale.z = 1f;
        var endScale = new Vector3(0f, 0f, 1f);

        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotTrans.localScale = Vector3.Lerp(startScale, endScale, progress);

            yield return null;
        }

        slotTrans.localScale = endScale;
    }

    /// <summary>
    /// Grows the slot from its current scale to initScale over the full cardSlotTransDuration,
    /// following cardSlotShowCurve. The lerp is unclamped, so the curve can push the scale past
    /// initScale.
    /// </summary>
    public static IEnumerator SlotShowAnim(Transform slotTrans, Vector3 initScale)
    {
        var duration = MatchManager.instance.paths.cardSlotTransDuration;
        var startScale = slotTrans.localScale;
        startScale.z = 1f;
        var endScale = initScale;
        endScale.z = 1f;

        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotTrans.localScale = Vector3.LerpUnclamped(startScale, endScale,
                MatchManager.instance.paths.cardSlotShowCurve.Evaluate(progress));

            yield return null;
        }

        slotTrans.localScale = endScale;
    }

    /// <summary>
    /// Highlights the card as selected if one is given, then lifts the slot by cardSlotYOffset on
    /// local Y.
    /// </summary>
    public static IEnumerator SelectHandSlot(Transform slotT, Card3D card)
    {
        card?.view.AddHighlight(HighlightView.HighlightState.SELECTED);

        var startPos = slotT.localPosition;
        var endPos =
            new Vector3(startPos.x, startPos.y + MatchManager.instance.paths.cardSlotYOffset, startPos.z);

        var duration = MatchManager.instance.paths.selectDuration;
        var curve = MatchManager.instance.paths.selectCurve;

        for (float t = 0f; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotT.localPosition = Vector3.Lerp(startPos, endPos, curve.Evaluate(progress));

            yield return null;
            
            // Unity's null comparison is true for a destroyed object, so this check ends the
            // coroutine if the slot is destroyed between frames.
            if (slotT == null)
            {
                yield break;
            }
        }

        slotT.localPosition = endPos;
    }

    /// <summary>
    /// Removes the selected highlight and moves the slot to local position zero, not to where the
    /// selection started.
    /// </summary>
    public static IEnumerator DeSelectHandSlot(Transform slotT, Card3D card)
    {
        card?.view.RemoveHighlight(HighlightView.HighlightState.SELECTED);
        var startPos = slotT.localPosition;
        var endPos = Vector3.zero;

        var duration = MatchManager.instance.paths.selectDuration;
        var curve = MatchManager.instance.paths.deselectCurve;

        for (var t = 0f; t < duration; t += Time.smoothDeltaTime)
        {
            var progress = t / duration;

            slotT.localPosition = Vector3.LerpUnclamped(startPos, endPos, curve.Evaluate(progress));

            yield return null;
            
            if (slotT == null)
            {
                yield break;
            }
        }

        slotT.localPosition = endPos;
    }

    /// <summary>
    /// Builds a rect-fit step named "RECT " plus the addon, with options.offset as its target
    /// position. OnComplete is only assigned when the options carry an action, so a null action
    /// leaves the step's own value in place.
    /// </summary>
    public static CardRectAnimation GetRectAnimation(CardPositioner positioner, RectTransform fitRect,
        FillRectOptions options, string nameAddon = null)
    {
        var rectAnim = new CardRectAnimation(fitRect);
        rectAnim.AnimReferenceName = "RECT " + nameAddon;
        rectAnim.durationInSeconds = options.durationInSeconds;
        rectAnim.easeType = options.easeType;
        rectAnim.startingLayer = options.startingLayer;
        rectAnim.endingLayer = options.endingLayer;

        rectAnim.targetTransform.position = options.offset;

        rectAnim.adjustEndpointWithRotationProvidedByMover = options.adjustEndpointWithRotationProvidedByMover;
        rectAnim.adjustEndpointWithOffsetProvidedByMover = options.adjustEndpointWithOffsetProvidedByMover;
        rectAnim.adjustEndpointWithScaleProvidedByMover = options.adjustEndpointWithScaleProvidedByMover;

        if (options.onCompleteAction != null)
        {
            rectAnim.OnComplete = options.onCompleteAction;
        }

        return rectAnim;
    }
}

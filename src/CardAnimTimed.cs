/*
 * Tweens a card's position, rotation and scale from the values read at Play to a target, in local
 * or world space. A DOTween float tween runs from 0 to 1, and its eased value drives the
 * interpolation. The target can be absolute or an offset from the start, and a mover implementing
 * the endpoint provider interfaces can add to it. A zero duration applies the end values at once
 * and completes in the same call.
 */
using System;
using UnityEngine;
using DG.Tweening;

[Serializable]
public class CardAnimTimed : CardTransformAnimation
{
    /// <summary>
    /// Selects local or world position and rotation; scale is read, and in both spaces written, as
    /// local scale.
    /// </summary>
    public Space space = Space.Self;
    public bool adjustEndpointWithOffsetProvidedByMover = false;
    public bool adjustEndpointWithRotationProvidedByMover = false;
    public bool adjustEndpointWithScaleProvidedByMover = false;
    /// <summary>
    /// When true, targetTransform is added to the start values, with rotation multiplied, instead
    /// of replacing them.
    /// </summary>
    public bool isTransformAnOffset = false;

    /// <summary>
    /// Each false flag makes SetTransform leave that part of the transform alone during the tween.
    /// </summary>
    public bool animatePos = true;
    public bool animateRot = true;
    public bool animateScale = true;

    public Ease easeType = Ease.InOutSine;
    public float durationInSeconds = 1.0f;
    public TransformData targetTransform = new TransformData();

    Tweener positionTween;

    protected Vector3 startPos;
    protected Quaternion startRot;
    protected Vector3 startScale;

    protected Vector3 endPos;
    protected Quaternion endRot;
    protected Vector3 endScale;

    public CardAnimTimed() : base()
    {
       
    }

    public CardAnimTimed(float duration_s, Space animSpace, Vector3 pos)
    {
        this.durationInSeconds = duration_s;
        this.space = animSpace;

        this.targetTransform.position = pos;
        this.targetTransform.rotation = Quaternion.identity;
        this.targetTransform.scale = Vector3.one;
    }

    public CardAnimTimed(float duration_s, Space animSpace, Vector3 pos, Quaternion rot) : this(duration_s, animSpace, pos, rot, Vector3.one)
    {
    }

    public CardAnimTimed(float duration_s, Space animSpace, Vector3 pos, Quaternion rot, Vector3 scale)
    {
        this.durationInSeconds = duration_s;
        this.space = animSpace;

        this.targetTransform.position = pos;
        this.targetTransform.rotation = rot;
        this.targetTransform.scale = scale;
    }

    public CardAnimTimed(CardAnimTimed copy) : base(copy)
    {
        this.space = copy.space;
        this.adjustEndpointWithOffsetProvidedByMover = copy.adjustEndpointWithOffsetProvidedByMover;
        this.adjustEndpointWithRotationProvidedByMover = copy.adjustEndpointWithRotationProvidedByMover;
        this.adjustEndpointWithScaleProvidedByMover = copy.adjustEndpointWithScaleProvidedByMover;
        this.isTransformAnOffset = copy.isTransformAnOffset;
        this.easeType = copy.easeType;
        this.durationInSeconds = copy.durationInSeconds;
        this.targetTransform = new TransformData(copy.targetTransform);  //deep copy of TransformData
        this.animatePos = copy.animatePos;
        this.animateRot = copy.animateRot;
        this.animateScale = copy.animateScale;
        // The copy shares the source's OnComplete callback, while targetTransform is cloned.
        this.OnComplete = copy.OnComplete;
    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        // Start values are captured on every Play, so the tween begins from wherever the card is
        // at that moment.
        startPos = this.space == Space.Self ? positioner.localPosition : positioner.worldPosition;
        startRot = this.space == Space.Self ? positioner.localRotation : positioner.worldRotation;
        startScale = positioner.localScale;

        if(this.isTransformAnOffset)
        {
            endPos = this.startPos + this.targetTransform.position;
            endRot = this.startRot * this.targetTransform.rotation;
            // Scale offsets add: start (1,1,1) with target (0.5,0.5,0.5) ends at (1.5,1.5,1.5).
            endScale = this.startScale + this.targetTransform.scale;
        }
        else
        {
            endPos = this.targetTransform.position;
            endRot = this.targetTransform.rotation;
            endScale = this.targetTransform.scale;
        }
        

        // Mover adjustments are applied after the end point is chosen; position and scale add, and
        // rotation multiplies on the right.
        if(adjustEndpointWithOffsetProvidedByMover)
        {
            IEndpointPositionOffsetProvider posProvider;
            if ((posProvider = dataProvidingMover as IEndpointPositionOffsetProvider) != null)
            {
                endPos += posProvider.GetCardPositionOffset(positioner);
            }
        }

        if(adjustEndpointWithRotationProvidedByMover)
        {
            IEndpointRotationOffsetProvider rotProvider;
            if((rotProvider = dataProvidingMover as IEndpointRotationOffsetProvider) != null)
            {
                endRot *= rotProvider.GetCardRotationOffset(positioner);
            }
        }

        if(adjustEndpointWithScaleProvidedByMover)
        {
            IEndpointScaleOffsetProvider scaleProvider;
            if ((scaleProvider = dataProvidingMover as IEndpointScaleOffsetProvider) != null)
            {
                endScale += scaleProvider.GetCardScaleOffset(positioner);
            }
        }

        // Exact comparison: only a duration of exactly 0 skips the tween.
        if (this.durationInSeconds == 0)
        {
            //no time was allotted, just complete instantly
            SetTransform(1.0f);
            Complete();
        }
        else
        {
            //we have time, do the tweening
            positionTween = DOTween.To(() => { return 0.0f; }, SetTransform, 1.0f, this.durationInSeconds)
                .SetEase(this.easeType);
            // Complete runs when the tween finishes; because the getter returns 0, the tween
            // always starts from 0.
            positionTween.onComplete = Complete;
        }
    }

    protected virtual void SetTransform(float delta)
    {
        // delta is the eased tween value, 0 at start and 1 at end; Lerp clamps it to that range.
        if (this.space == Space.Self)
        {
            if(this.animatePos)
                positioner.SetLocalPosition(Vector3.Lerp(this.startPos, this.endPos, delta));
            if(this.animateRot)
                positioner.SetLocalRotation(Quaternion.Lerp(this.startRot, this.endRot, delta));
            if (this.animateScale)
            {
                positioner.SetLocalScale(Vector3.Lerp(this.startScale, this.endScale, delta));
                
            }
        }
        else
        {
            if(this.animatePos)
                positioner.SetWorldPosition(Vector3.Lerp(this.startPos, this.endPos, delta));
            if(this.animateRot)
                positioner.SetWorldRotation(Quaternion.Lerp(this.startRot, this.endRot, delta));
            if (this.animateScale)
            {
                // World space still writes scale as local scale, assigned through the property
                // instead of a setter method.
                positioner.localScale = Vector3.Lerp(this.startScale, this.endScale, delta);
                
            }
        }
    }

    public override void Stop()
    {
        positionTween.Kill();
    }
}

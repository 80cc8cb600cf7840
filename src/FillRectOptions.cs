/*
 * Settings for rect-fit steps, read by GetRectAnimation and the bounce helpers in
 * CardPresetAnimations. The defaults are 0.25 s with InCubic easing, both layers at -1, no offset
 * and no mover adjustments. InstantCenterFill is one shared static instance with zero duration.
 * Changing its fields changes them for every later caller, so a caller that needs other values
 * should use the copy constructor first.
 */
using System;
using UnityEngine;

[Serializable]
public class FillRectOptions
{
    public static readonly FillRectOptions InstantCenterFill = new FillRectOptions()
    {
        durationInSeconds = 0f,
    };

    /// <summary>
    /// Vector2.zero converts implicitly to a zero Vector3.
    /// </summary>
    public Vector3 offset = Vector2.zero;
    /// <summary>
    /// The copy constructor copies this delegate reference, so copies share the same action.
    /// </summary>
    public Action<CardTransformAnimation, CardPositioner> onCompleteAction;
    public float durationInSeconds = 0.25f;
    public DG.Tweening.Ease easeType = DG.Tweening.Ease.InCubic;
    public int startingLayer = -1;
    [Tooltip("endingLayer of -1 will retain layer set by above CardLayer variable")]
    public int endingLayer = -1;
    public bool adjustEndpointWithOffsetProvidedByMover = false;
    public bool adjustEndpointWithRotationProvidedByMover = false;
    public bool adjustEndpointWithScaleProvidedByMover = false;

    public FillRectOptions()
    {
        
    }
    
    public FillRectOptions(FillRectOptions copy)
    {
        this.offset = copy.offset;
        this.durationInSeconds = copy.durationInSeconds;
        this.easeType = copy.easeType;
        this.startingLayer = copy.startingLayer;
        this.endingLayer = copy.endingLayer;
        this.onCompleteAction = copy.onCompleteAction;
        this.adjustEndpointWithOffsetProvidedByMover = copy.adjustEndpointWithOffsetProvidedByMover;
        this.adjustEndpointWithRotationProvidedByMover = copy.adjustEndpointWithRotationProvidedByMover;
        this.adjustEndpointWithScaleProvidedByMover = copy.adjustEndpointWithScaleProvidedByMover;
    }
}

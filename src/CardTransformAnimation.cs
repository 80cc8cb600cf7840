using System;
using UnityEngine;

/// <summary>
/// A serializable class which can be implemented in order to move a card with a sequence of given parameters
/// defined in a class which Unity's editor can define, and Unity can serialize.
/// </summary>
[Serializable]
public abstract class CardTransformAnimation
{
    /// <summary>
    /// Set by Play through Init; stays null until the animation has been played once.
    /// </summary>
    public CardPositioner positioner { get; private set; }
    public int sequenceOrder = 0;
    public string AnimReferenceName = null;
    public string GuaranteedName { get { return AnimReferenceName ?? "Unnamed"; } }

    public Action<CardTransformAnimation, CardPositioner> OnComplete;

    /// <summary>
    /// A value of -1 means the layer is left unchanged when the animation starts.
    /// </summary>
    public int startingLayer = -1;
    public int endingLayer = -1;

    protected CardMover dataProvidingMover;

    public enum CardAnimType
    {
        TIMED,
        CLIP,
        PATH,
        REPARENT,
        DELAY,
        RECT,
        VIEW_MODE,
        AWAIT_VIEW_MODE,
        SFX,
    }

    protected CardTransformAnimation() { }

    /// <summary>
    /// Copies settings only; the positioner and the data-providing mover are not carried over to
    /// the copy.
    /// </summary>
    protected CardTransformAnimation(CardTransformAnimation copy)
    {
        this.AnimReferenceName = copy.AnimReferenceName;
        this.OnComplete = copy.OnComplete;
        this.startingLayer = copy.startingLayer;
        this.endingLayer = copy.endingLayer;
        this.sequenceOrder = copy.sequenceOrder;
    }

    public void AssignDataProvidingMover(CardMover mover) { dataProvidingMover = mover; }

    /// <summary>
    /// The starting layer is applied before Init, so the layer is already switched when a subclass
    /// begins its motion.
    /// </summary>
    public virtual void Play(CardPositioner positioner)
    {
        if (this.startingLayer != -1 && this.startingLayer != positioner.gameObject.layer)
        {
            positioner.SetCardLayer(this.startingLayer);
        }
        Init(positioner);
    }

    protected void Init(CardPositioner positioner)
    {
        this.positioner = positioner;
    }

    public virtual void Stop() { }

    /// <summary>
    /// Needs Play to have run first, since positioner is read here; the ending layer is applied
    /// before OnComplete fires, so callbacks see the final layer.
    /// </summary>
    protected virtual void Complete()
    {
        if (endingLayer >= 0 && endingLayer != positioner.gameObject.layer)
        {
            positioner.SetCardLayer(this.endingLayer);
        }

        if (OnComplete != null) OnComplete(this, positioner);
    }

    /// <summary>
    /// Stops the animation and returns to its initial state.
    /// </summary>
    public virtual void Cancel(CardPositioner positioner)
    {
       
    }

    public bool IsDataProvidingMoverOfType(MoverType type)
    {
        return dataProvidingMover != null && dataProvidingMover.Type == type;
    }
}

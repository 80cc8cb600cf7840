using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Drop target that expects a card (the parent or attachee) to have multiple card dragging controllers attached.
///
/// It should only be used when it's known that all the other dragging controls are of Card3D or derived types.
/// </summary>
public class AttachCardDropTarget : PlayerCardDropTarget
{
    private Card3D parentCard;
    private bool isScalingEnabled = false;

    protected override void Awake()
    {
        base.Awake();

        AssignParentCardReference();
    }

    /// <summary>
    /// Forced acceptance skips the attach rules entirely.
    /// </summary>
    public override bool CanReceiveDrop(Card3D card)
    {
        return ShouldForceAllowReceivedDrops || CanAttachToParentCard(card);
    }

    public override void OnHoverEnter(Card3D card)
    {
        if (this.CanReceiveDrop(card))
        {
            SetScaledState(true);
        }

        base.OnHoverEnter(card);
    }

    public override void OnHoverExit(Card3D card)
    {
        // Base handling runs first here, while on enter the scale-up runs before the base call;
        // scaling is cancelled regardless of whether the drop was allowed.
        base.OnHoverExit(card);

        SetScaledState(false);
    }

    private void SetScaledState(bool shouldScaleUp)
    {
        // Skips repeat calls, so the scale transition only runs when the state actually changes.
        if (isScalingEnabled == shouldScaleUp)
            return;

        parentCard.view.TransitionCardScale(shouldScaleUp);
        isScalingEnabled = shouldScaleUp;
    }

    public override float GetDropScaleFactor()
    {
        //if we're attaching to a bench card, shrink the draggee to 50% of normal size
        return parentCard && parentCard.owner is BenchController
            ? 0.5f
            : base.GetDropScaleFactor();
    }

    private bool CanAttachToParentCard(Card3D draggedCard)
    {
        return IsParentCardADaldedorInPlay()
            && parentCard.CanAttach(draggedCard);
    }

    /// <summary>
    /// Re-resolves the parent after it has been destroyed. If no Card3D owner remains, parentCard
    /// stays null and the parent is not treated as in play.
    /// </summary>
    private bool IsParentCardADaldedorInPlay()
    {
        //avoid trying to get the owner if it's no longer valid (ie the "parent" card was destroyed)
        if (!parentCard)
        {
            AssignParentCardReference();
            if (!parentCard)
                return false;
        }

        return parentCard.owner is ActiveController 
            || parentCard.owner is BenchController;
    }

    private void AssignParentCardReference()
    {
        try
        {
            // First throws when associatedOwners has no Card3D; that case is stored as null.
            parentCard = associatedOwners.OfType<Card3D>().First();
        }
        catch (Exception)
        {
            parentCard = null;
        }
    }
}

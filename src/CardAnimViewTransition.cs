/*
 * A queued card animation step that switches the card's view between big, small, hidden and icon
 * forms. Play can first copy the view mode from the positioner's current mover, then runs the base
 * step, then calls the matching view transition. The big, small and hidden branches call Complete
 * straight after their transition call, while the icon branch hands Complete over as a callback.
 */
using System;
using UnityEngine;

[Serializable]
public class CardAnimViewTransition : CardTransformAnimation
{
    /// <summary>
    /// When true, Play overwrites the viewMode field with the current mover's mode, so the copied
    /// value also stays in place for any later play of this step.
    /// </summary>
    public bool getViewModeFromMover;
    public CardViewMode viewMode;
    public bool autoComplete;
    public bool immediate;

    public CardAnimViewTransition()
    {
        this.getViewModeFromMover = false;
        this.viewMode = CardViewMode.NONE;
        this.autoComplete = true;
        this.immediate = true;
    }

    /// <summary>
    /// Leaves getViewModeFromMover at its field default of false, so the given mode is used as is.
    /// </summary>
    public CardAnimViewTransition(CardViewMode viewMode, bool autoComplete = true, bool immediate = true)
    {
        this.viewMode = viewMode;
        this.autoComplete = autoComplete;
        this.immediate = immediate;
    }

    public CardAnimViewTransition(CardAnimViewTransition copy) : base(copy)
    {
        this.getViewModeFromMover = copy.getViewModeFromMover;
        this.viewMode = copy.viewMode;
        this.autoComplete = copy.autoComplete;
        this.immediate = copy.immediate;
    }

    public override void Play(CardPositioner positioner)
    {
        if (this.getViewModeFromMover && positioner && positioner.CurrentMover)
        {
            this.viewMode = positioner.CurrentMover.ViewMode;
        }
        base.Play(positioner);

        // A viewMode of NONE, or a missing card, matches none of the branches below, so none of
        // them calls Complete here.
        if (positioner.card)
        {
            if (viewMode == CardViewMode.BIG)
            {
                positioner.card.view.TransitionToBigCard(positioner.card.cardInfo, immediate, autoComplete);
                // Complete follows directly after the call, unlike the icon branch, which passes
                // Complete in as a callback.
                Complete();
            }
            else if (viewMode == CardViewMode.SMALL)
            {
                positioner.card.view.TransitionToSmallCard(positioner.card.cardInfo, immediate, autoComplete);
                Complete();
            }
            else if (viewMode == CardViewMode.HIDDEN)
            {
                positioner.card.view.TransitionToHidden();
                Complete();
            }
            else if (viewMode == CardViewMode.ICON)
            {
                // Trainers become tool icons and every other card an energy icon.
                // Complete is passed in so the queue waits for the icon transition.
                positioner.card.view.TransitionToIcon(positioner.card.isTrainer ? Card3DAttachments.AttachmentType.Tool : Card3DAttachments.AttachmentType.Energy, Complete, immediate, autoComplete);
            }
        }
    }
}

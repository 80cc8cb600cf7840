/*
 * Card animation step that finishes when the card view's transition animation finishes. Play and
 * Cancel both first mark the queued transition endpoint as reached. Play then waits for the view's
 * completion check, or completes at once if no transition is running. Cancel does not wait: it
 * marks both completion stages itself and turns off the transition glow.
 */
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;

[System.Serializable]
public class AwaitViewTransition : CardTransformAnimation
{
    public AwaitViewTransition() { }
    
    public AwaitViewTransition(AwaitViewTransition copy) : base(copy) { }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        var viewController = positioner.card.view;
        viewController.MarkQueuedTransitionEndpointReached();
        
        if (viewController.IsTransitionAnimationRunning())
        {
            AnywhereCoroutine.Instance.YieldUntilTrue(viewController.IsTransitionAnimationComplete).ThenExecute(
                Command.Obtain<AwaitViewTransition>(this, (thisAnim) => { thisAnim.Complete(); }));
        }
        else
        {
            // Anim is already complete, regardless of when/if it actually started.
            Complete();
        }
    }

    public override void Cancel(CardPositioner positioner)
    {
        base.Cancel(positioner);

        var viewController = positioner.card.view;
        viewController.MarkQueuedTransitionEndpointReached();
        
        if (viewController.IsTransitionAnimationRunning())
        {
            // Cancel sets both completion flags here because nothing later will wait for the view
            // to report them.
            viewController.MarkTransitionAnimComplete();
            viewController.MarkTransitionFullyComplete();
            viewController.ForceDisableTransitionGlow();
        }
    }
}

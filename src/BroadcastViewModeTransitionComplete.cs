using UnityEngine;

/// <summary>
/// On leaving this state, reports the transition animation complete to the nearest parent
/// Card3DViewController, if one exists.
/// </summary>
public class BroadcastViewModeTransitionComplete : StateMachineBehaviour
{
   // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
   public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
   {
      base.OnStateExit(animator, stateInfo, layerIndex);

      // Find the Card3DViewController
      Card3DViewController viewController = animator.GetComponentInParent<Card3DViewController>();
      
      // Mark the transition as finished
      if (viewController)
      { viewController.MarkTransitionAnimComplete(); }
   }
}

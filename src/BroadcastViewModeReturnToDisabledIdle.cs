using UnityEngine;

/// <summary>
/// On entering this state, tells the nearest Card3DViewController on the animator or its parents
/// that the transition is fully complete. Does nothing if there is none.
/// </summary>
public class BroadcastViewModeReturnToDisabledIdle : StateMachineBehaviour
{
   // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
   public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
   {
      base.OnStateEnter(animator, stateInfo, layerIndex);

      // Find the Card3DViewController
      Card3DViewController viewController = animator.GetComponentInParent<Card3DViewController>();
   
      // Mark the transition as finished
      if (viewController)
      { viewController.MarkTransitionFullyComplete(); }
   }
}

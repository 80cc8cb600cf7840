/*
 * State behaviour that sets the animator's isComplete bool to true on entering the state and again
 * on every update while in it.
 */
using UnityEngine;
 
public class SetCompleteOnEnter : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		animator.SetBool("isComplete", true);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool("isComplete", true);
	}
}

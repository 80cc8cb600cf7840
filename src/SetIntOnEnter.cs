/*
 * State behaviour that writes a configured integer into a named animator parameter when the state
 * is entered.
 */
using UnityEngine;
 
public class SetIntOnEnter : StateMachineBehaviour
{
	public string intParamName;
	public int value;
 
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetInteger(intParamName, value);
	}
}

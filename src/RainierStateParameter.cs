/*
 * Sets one animator parameter by name according to its type, which defaults to the NextState
 * trigger. val is unboxed to bool, int or float, so it must hold exactly that type, and triggers
 * ignore it.
 */
using UnityEngine;

[System.Serializable]
public class RainierStateParameter {
	public AnimatorControllerParameterType parameterType = AnimatorControllerParameterType.Trigger;
	public string name = "NextState";

	public void SetParameter(Animator animator, object val) {
		switch (parameterType) {
			case AnimatorControllerParameterType.Trigger:
				animator.SetTrigger(name);
				break;
			case AnimatorControllerParameterType.Bool:
				animator.SetBool(name, (bool)val);
				break;
			case AnimatorControllerParameterType.Int:
				animator.SetInteger(name, (int)val);
				break;
			case AnimatorControllerParameterType.Float:
				animator.SetFloat(name, (float)val);
				break;
		}
	}
}

using UnityEngine;

/// <summary>
/// Deactivates the object when a state exits while the visibility bool is false, ending the hide
/// animation.
/// </summary>
public class DisableOnStateExit : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The parameter name is fixed; it must match the EnabledAnimation key on the same object.
        if (!animator.GetBool("Visible")) //Note: This is owned by the same gameobject as Visibility Animator, that's how we know which visibility state to use.
        {
            animator.gameObject.SetActive(false);
        }
    }
}

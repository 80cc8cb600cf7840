/*
 * Forwards animator parameter writes from event calls to a serialized list of Animators, using one
 * configurable parameter name for triggers and integers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class AnimationChainEvent : MonoBehaviour {

    [SerializeField]
    private List<Animator> animList= new List<Animator>();
    [FormerlySerializedAs("triggerName")]
    [SerializeField]
    private string variableName = "Trigger";

    #region Public Methods
    /// <summary>
    /// index must lie within animList; an out-of-range index throws.
    /// </summary>
    public void TriggerAnimation(int index)
    {
        animList[index].SetTrigger(variableName) ;
    }

    public void TriggerAllAnimations()
    {
        foreach (Animator animator in animList)
        {
            animator.SetTrigger(variableName);
        }
    }

    /// <summary>
    /// The bool and integer setters touch only the first animator, so animList must hold at least
    /// one entry.
    /// </summary>
    public void SetFirstAnimBoolToTrue(string boolName)
    {
        animList[0].SetBool(boolName, true);
    }

    public void SetFirstAnimBoolToFalse(string boolName)
    {
        animList[0].SetBool(boolName, false);
    }

    public void SetIntAtVariableName(int value)
    {
        animList[0].SetInteger(variableName, value);
    }

    #endregion
}

/*
 * Shows or hides one avatar frame through its animator and records the last requested state.
 */
using UnityEngine;

public class BIO_AvatarView : MonoBehaviour
{
    #region Properties
    public bool currentlyVisible { get; private set; }
    #endregion

    #region Fields
	[SerializeField] private Animator frameAnimator = null;
	#endregion

	#region Methods
    public void SetVisibility(bool isVisible)
    {
		// The animator's "Visible" bool drives the show and hide transition.
		frameAnimator.SetBool("Visible", isVisible);
        currentlyVisible = isVisible;
    }
    #endregion
}

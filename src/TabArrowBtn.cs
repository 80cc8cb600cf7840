/*
 * Arrow button that points its arrow right by turning it 180 degrees around Z, or left by
 * resetting the rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabArrowBtn : MonoBehaviour
{
	public Button btn;
    public RectTransform arrowTransform;

    public void SetDir(bool right)
    {
        arrowTransform.localRotation = right ? Quaternion.Euler(0, 0, 180) : Quaternion.Euler(0,0, 0);
    }
}

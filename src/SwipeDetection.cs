/*
 * Swipe permission check whose answer is always false.
 */
using UnityEngine;

public class SwipeDetection : MonoBehaviour
{

	public bool IsSwipeAllowedViewport()
	{
		return false;
	}
}

/*
 * Forwards a call to the referenced RpsResultDisplay's UpdateResultText, so that step can be
 * triggered from this GameObject.
 */
using UnityEngine;

public class RpsTextUpdateEvent : MonoBehaviour
{
	[SerializeField] private RpsResultDisplay resultDisplay = null;
	
	public void UpdateRpsResultText()
	{
		resultDisplay.UpdateResultText();
	}
}

/*
 * Drives a ScrollRect horizontally: it sets the horizontal velocity while keeping the vertical
 * one, or snaps to the left edge.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardScrollPanelRegion : MonoBehaviour
{
	[SerializeField] private ScrollRect scroller;

	public void SetVel(float horizontalVelocity)
	{
		scroller.velocity = new Vector2(horizontalVelocity, scroller.velocity.y);
	}

	public void SnapToLeft()
	{
		scroller.horizontalNormalizedPosition = 0;
	}

}

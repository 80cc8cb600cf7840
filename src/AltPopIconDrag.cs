/*
 * Makes a UI element follow the mouse once the pointer has been held on it for over half a second.
 * Releasing the pointer resets the timer and stops the drag.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;



public class AltPopIconDrag : EventTrigger {
	private bool dragging = false;
	private float time = 0f;
	private bool pressed = false;
	
	// Update is called once per frame
	public void Update () {
		if (!dragging && pressed) {
			time += Time.deltaTime;
			if (time > 0.5f) {
				dragging = true;
			}
		}
		if (dragging) {
			this.transform.position = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		pressed = true;
	}
	
	public override void OnPointerUp(PointerEventData eventData)
	{
		time = 0f;
		pressed = false;
		dragging = false;
	}
}

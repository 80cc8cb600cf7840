/*
 * Full-screen pointer catcher for NPC popups: a press runs the serialized close actions and clears
 * the currently open popup record.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NPCPopupAutoClose : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
{
	[SerializeField] private Button.ButtonClickedEvent pointerDownActions = new Button.ButtonClickedEvent();

	public void OnPointerDown( PointerEventData eventData )
	{
		pointerDownActions?.Invoke();
		CurrentlyOpenNPCPopup.Clear();
	}

	/// <summary>
	/// Runs the close actions but leaves the currently open record untouched; ClearCurrentlyOpen
	/// does that separately.
	/// </summary>
	public void Close()
	{
		pointerDownActions?.Invoke();
	}

	public void ClearCurrentlyOpen()
	{
		CurrentlyOpenNPCPopup.Clear();
	}
}

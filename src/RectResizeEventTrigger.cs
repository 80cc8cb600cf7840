/*
 * Re-raises every RectTransform size change as an event that can be assigned in the inspector and
 * carries that RectTransform.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A concrete subclass gives the event a serializable type with a RectTransform argument.
/// </summary>
[System.Serializable]
public class RectResizeEvent : UnityEvent<RectTransform>
{}

[RequireComponent(typeof(RectTransform))]
public class RectResizeEventTrigger : MonoBehaviour
{
    public RectResizeEvent OnRectTransformSizeChanged = new RectResizeEvent();

	private void OnRectTransformDimensionsChange()
	{
        OnRectTransformSizeChanged?.Invoke(transform as RectTransform);
	}
}

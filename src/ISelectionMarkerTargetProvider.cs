/*
 * Returns the RectTransform that a selection marker targets.
 */
using UnityEngine;
using UnityEngine.UI;

public interface ISelectionMarkerTargetProvider
{
    public RectTransform GetTarget();
}

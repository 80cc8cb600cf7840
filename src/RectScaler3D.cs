/*
 * Keeps a list of transforms uniformly scaled to this RectTransform's width or height times
 * scaleFactor. The scale is recomputed at Start and whenever Unity reports that the rect's size
 * changed.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class RectScaler3D : MonoBehaviour
{
    [SerializeField] private List<Transform> scaledTransforms;

    [SerializeField] private RectTransform.Axis sourceAxis = RectTransform.Axis.Horizontal;

    [SerializeField] private float scaleFactor = 1;

    private RectTransform MyRect => transform as RectTransform;

    private float ReferenceDimension
        => sourceAxis == RectTransform.Axis.Horizontal ? MyRect.rect.width : MyRect.rect.height;

    /// <summary>
    /// For example, a width of 300 with scaleFactor 0.01 gives every listed transform a scale of
    /// (3, 3, 3).
    /// </summary>
    private float ScaleValue => ReferenceDimension * scaleFactor;

    private void Start()
    {
        OnRectTransformDimensionsChange();
    }

    private void OnRectTransformDimensionsChange()
    {
        var scaledValue = ScaleValue;
        var newScale = new Vector3(scaledValue, scaledValue, scaledValue);

        foreach (var scaledTransform in scaledTransforms)
        {
            scaledTransform.localScale = newScale;
        }
    }
}

/*
 * Holds one border as a height fraction shared by two rects: TopRect's bottom anchor and
 * BottomRect's top anchor. Zeroing their height offsets makes both edges sit exactly on that line.
 */
using UnityEngine;

public class VerticalSharedRectBorder : MonoBehaviour
{
    [SerializeField] private RectTransform TopRect;
    [SerializeField] private RectTransform BottomRect;
    [SerializeField] private float initialBorderPosition = 0.15f;

    public float CurrBorderPosition => TopRect.anchorMin.y;

    private void Start()
    {
        SetBorderPosition(initialBorderPosition);
    }

    public void SetBorderPosition(float heightPercent)
    {
        TopRect.SetAnchorMinY(heightPercent);
        BottomRect.SetAnchorMaxY(heightPercent);

        TopRect.SetSizeDeltaY(0);
        BottomRect.SetSizeDeltaY(0);
    }
}

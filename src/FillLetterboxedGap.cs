/*
 * Enlarges a RectTransform so it also covers the letterbox strips along chosen screen edges.
 * Offsets arrive through SetRectToOffsetLetterbox, either pushed by a manager or, when
 * searchForGapFillManager is set, pulled at Start from a LetterboxedGapFillManager found in the
 * scene. For most edge settings the pivot is first moved to the side away from the covered edges
 * without shifting the rect, so the added size grows outward toward those edges. Settings that
 * cover opposite edges also shift the anchored position. Sizes are computed from a baseline
 * captured on the first call, so repeated calls replace earlier growth rather than adding to it.
 */
using UnityEngine;
using LANNOLIX.Letterboxing;

/// <summary>
/// On objects with a RectTransform, this will expand it to fil any letterboxing sapces, and do so for each panel screen edge given.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class FillLetterboxedGap : MonoBehaviour
{
    /// <summary>
    /// Which screen edges the rect touches; selects the pivot, size and position rule applied in
    /// SetRectToOffsetLetterbox.
    /// </summary>
    [SerializeField]
    private ScreenAdjacentEdges screenAdjacentEdges;

    /// <summary>
    /// When set, Start looks up a manager and applies its current offsets right away.
    /// </summary>
    [SerializeField]
    private bool searchForGapFillManager;

    private RectTransform mRect;

    /// <summary>
    /// Marks that initRectSizeDelta holds the baseline size; it is set only inside
    /// SetRectToOffsetLetterbox, so the first call there captures the baseline again even after
    /// Start stored one.
    /// </summary>
    private bool             initRectSizeSet  = false;
    private Vector2          initRectSizeDelta = Vector2.zero;

    private enum ScreenAdjacentEdges
    {
        left,
        leftTop,
        top,
        topRight,
        right,
        rightBottom,
        bottom,
        bottomLeft,
        leftTopBottom,
        topLeftRight,
        rightTopBottom,
        bottomLeftRight,
        widthStretch,
        heightStretch,
        fullStretch,
    }

    private void Start()
    {
        mRect = GetComponent<RectTransform>();
        initRectSizeDelta = mRect.sizeDelta;

        if (searchForGapFillManager)
        {
            SearchForGapFillManagerToGetSafeZoneOffsets();
        }
    }

    /// <summary>
    /// Tries to get the safezone offsets from a LetterboxedGapFillManager in the scene and populate the objects rect transform based 
    /// on those values.
    /// </summary>
    private void SearchForGapFillManagerToGetSafeZoneOffsets()
    {
        LetterboxedGapFillManager lbManager = GameObject.FindObjectOfType<LetterboxedGapFillManager>();
        if (lbManager == null)
        {
            Debug.LogWarning("No Letterbox Gap Fill Manager was found");
            return;
        }

        float lb = 0;
        float lt = 0;
        float lo = 0;
        float ro = 0;
        // The local out variables are named out of order, but traced through this call and the
        // next, left, top, right and bottom each reach the matching parameter of
        // SetRectToOffsetLetterbox.
        lbManager.GetSafezoneOffsets(out lt, out lo, out ro, out lb);

        SetRectToOffsetLetterbox(ro, lt, lb, lo);
    }

    /// <summary>
    /// Set this object's recttransform to increase its size by the defined letterbox screen size.
    /// </summary>
    public void SetRectToOffsetLetterbox(float lOffset, float tOffset, float rOffset, float bOffset)
    {
        if (mRect == null)
        {
            mRect = GetComponent<RectTransform>();
        }
        // Capturing the baseline once means, for a base width of 200 and lOffset 30, every call
        // yields 230 rather than 230, then 260, and so on.
        if (!initRectSizeSet)
        {
            initRectSizeDelta = mRect.sizeDelta;
            initRectSizeSet = true;
        }

        switch(screenAdjacentEdges)
        {
            case ScreenAdjacentEdges.left:
                // Pinning the right edge (pivot x of 1) makes the added width extend left, into
                // the gap.
                SetPivotWithoutChangingPosition(new Vector2(1, mRect.pivot.y));
                mRect.SetSizeDeltaX(initRectSizeDelta.x + lOffset);
                break;
            case ScreenAdjacentEdges.leftTop:
                SetPivotWithoutChangingPosition(Vector2.right);
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + lOffset, initRectSizeDelta.y + tOffset);
                break;
            case ScreenAdjacentEdges.top:
                SetPivotWithoutChangingPosition(new Vector2(mRect.pivot.x, 0));
                mRect.SetSizeDeltaY(initRectSizeDelta.y + tOffset);
                break;
            case ScreenAdjacentEdges.topRight:
                SetPivotWithoutChangingPosition(Vector2.zero);
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + rOffset, initRectSizeDelta.y + tOffset);
                break;
            case ScreenAdjacentEdges.right:
                SetPivotWithoutChangingPosition(new Vector2(0, mRect.pivot.y));
                mRect.SetSizeDeltaX(initRectSizeDelta.x + rOffset);
                break;
            case ScreenAdjacentEdges.rightBottom:
                SetPivotWithoutChangingPosition(Vector2.up);
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + rOffset, initRectSizeDelta.y + bOffset);
                break;
            case ScreenAdjacentEdges.bottom:
                SetPivotWithoutChangingPosition(new Vector2(mRect.pivot.x, 1));
                mRect.SetSizeDeltaY(initRectSizeDelta.y + bOffset);
                break;
            case ScreenAdjacentEdges.bottomLeft:
                SetPivotWithoutChangingPosition(Vector2.one);
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + lOffset, initRectSizeDelta.y + bOffset);
                break;
            case ScreenAdjacentEdges.leftTopBottom:
                SetPivotWithoutChangingPosition(new Vector2(1, 0.5f));
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + lOffset, initRectSizeDelta.y + tOffset + bOffset);
                // With pivot y at 0.5 the extra height splits evenly, so the rect is shifted by
                // half the difference: top 40 and bottom 10 give height +50 and a 15 upward shift,
                // extending 40 above and 10 below.
                mRect.SetAnchoredPosY((tOffset - bOffset) / 2);
                break;
            case ScreenAdjacentEdges.topLeftRight:
                SetPivotWithoutChangingPosition(new Vector2(0.5f, 0));
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + lOffset + rOffset, initRectSizeDelta.y + tOffset);
                // Same idea horizontally: left 30 and right 10 add 40 width and shift by -10, so
                // the rect extends 30 to the left and 10 to the right.
                mRect.SetAnchoredPosX(-(lOffset - rOffset) / 2);
                break;
            case ScreenAdjacentEdges.rightTopBottom:
                SetPivotWithoutChangingPosition(new Vector2(0, 0.5f));
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + rOffset, initRectSizeDelta.y + tOffset + bOffset);
                mRect.SetAnchoredPosY((tOffset - bOffset) / 2);
                break;
            case ScreenAdjacentEdges.bottomLeftRight:
                SetPivotWithoutChangingPosition(new Vector2(0.5f, 1));
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + lOffset + rOffset, initRectSizeDelta.y + bOffset);
                mRect.SetAnchoredPosX(-(lOffset - rOffset) / 2);
                break;
            // This case and heightStretch keep the current pivot; the half-difference shift gives
            // the exact per-edge growth only when that pivot is centred on the stretched axis.
            case ScreenAdjacentEdges.widthStretch:
                mRect.SetSizeDeltaX(initRectSizeDelta.x + lOffset + rOffset);
                mRect.SetAnchoredPosX(-(lOffset - rOffset) / 2);
                break;
            case ScreenAdjacentEdges.heightStretch:
                mRect.SetSizeDeltaY(initRectSizeDelta.y + tOffset + bOffset);
                mRect.SetAnchoredPosY((tOffset - bOffset) / 2);
                break;
            case ScreenAdjacentEdges.fullStretch:
                SetPivotWithoutChangingPosition(new Vector2(0.5f, 0.5f));
                mRect.sizeDelta = new Vector2(initRectSizeDelta.x + lOffset + rOffset, initRectSizeDelta.y + tOffset + bOffset);
                mRect.anchoredPosition = new Vector2(-(lOffset - rOffset) / 2, (tOffset - bOffset) / 2);
                break;
        }
    }

    /// <summary>
    /// Change a rect transform's pivot without causing its position on screen to change.  The rect transform's location
    /// will be compensated to achieve this effect
    /// </summary>
    private void SetPivotWithoutChangingPosition(Vector2 newPivot)
    {
        // Example: size 200x100, scale 1, pivot moving from (0.5,0.5) to (1,0.5) gives a delta of
        // (-100,0); subtracting it moves localPosition 100 to the right, matching the pivot's move
        // so the rect stays in place.
        Vector3 deltaPosition = mRect.pivot - newPivot;    // get change in pivot
        deltaPosition.Scale(mRect.rect.size);   // apply sizing
        deltaPosition.Scale(mRect.localScale);  // apply scaling
        mRect.pivot = newPivot;                             // change the pivot
        mRect.localPosition -= deltaPosition;    // reverse the position change
    }
}

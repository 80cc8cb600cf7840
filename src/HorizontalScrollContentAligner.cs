/*
 * Keeps a ScrollRect's content left-aligned and elastically scrollable when the layout is wider
 * than the viewport, and centered and clamped when it fits. The choice is re-evaluated on every
 * size change.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalScrollContentAligner : MonoBehaviour {

    [SerializeField]
    private LayoutGroup layout;
    [SerializeField]
    private ScrollRect scroll;

    private RectTransform content;
    private RectTransform viewport;
    private float viewportWidth;

    private void Awake()
    {
        content = scroll.content;
        // Without an assigned viewport, the ScrollRect's own RectTransform is used as the visible
        // area.
        viewport = scroll.viewport == null ? (RectTransform)scroll.transform : scroll.viewport;
    }

    void OnRectTransformDimensionsChange()
    {
        // Size changes can arrive before Awake has run, so the references are fetched here; the
        // method returns if they are still missing.
        if(content == null || viewport == null)
        {
            Awake();
            if(content == null || viewport == null)
            {
                return;
            }
        }

        viewportWidth = viewport.rect.width;
        
        if(layout.preferredWidth > viewportWidth)
        {
            content.SetBothXAnchors(0f);
            content.SetPivotX(0f);
            scroll.movementType = ScrollRect.MovementType.Elastic;
        }
        else
        {
            // Centering also resets anchored x to 0. For example, a preferred width of 300 in a
            // 400-wide viewport sits in the middle and can't be dragged.
            content.SetPivotX(0.5f);
            content.SetBothXAnchors(0.5f);
            content.SetAnchoredPosX(0);
            scroll.movementType = ScrollRect.MovementType.Clamped;
        }
    }
}

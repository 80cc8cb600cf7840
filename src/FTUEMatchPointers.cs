/*
 * Shows tutorial pointers (a tap or click hand, per-direction drag hands and an arrow) over scene
 * objects or UI elements. Awake hides every pointer, and Start or SetIndicatorSettings chooses
 * which hand counts as the focus pointer. The public Set* calls move a pointer under its target,
 * place it at the target's centre or bottom edge, copy the target's layer and then apply the
 * optional offset, rotation, scale and flip settings. ResetIndicator sends a pointer back under
 * its home parent (this object for world pointers, canvasParent for UI ones) and hides it. The
 * placement math shares two reusable corner buffers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Collections.Reorderable;

public class FTUEMatchPointers : MonoBehaviour
{
    public static readonly float halfScale = 0.5f;
    public static readonly float oneAndAQuarterScale = 1.25f;
    public static readonly float doubleScale = 2f;

    [SerializeField] Transform tap;
    [SerializeField] Transform leftClick;
    [SerializeField] Transform arrow;
    [SerializeField] Transform canvasParent;
    [SerializeField] Transform tapUI;
    [SerializeField] Transform leftClickUI;
    [SerializeField] Transform arrowUI;
    /// <summary>
    /// Each map gives one pointer per drag direction, world pointers here and canvas pointers in
    /// uiDragPointers; SetFocusPointerElement looks them up by the settings' dragDirection.
    /// </summary>
    [SerializeField, Reorderable(null, null, null, true, true, true, true)] DragDir2TransformMap dragPointers;
    [SerializeField, Reorderable(null, null, null, true, true, true, true)] DragDir2TransformMap uiDragPointers;

    /// <summary>
    /// Stays null until Start or SetIndicatorSettings runs, so the SetFocus* calls need one of
    /// those to have run first.
    /// </summary>
    private Transform focusPointer;
    private Transform focusPointerUI;
    private FTUEGuidanceImageSettings indicatorSettings;

    /// <summary>
    /// Every pointer starts hidden, and only a Set* call makes one visible again.
    /// </summary>
    private void Awake()
    {
        tap.gameObject.SetActive(false);
        leftClick.gameObject.SetActive(false);
        arrow.gameObject.SetActive(false);

        foreach (KeyValuePair<FTUEDragDirection, Transform> tile in dragPointers)
        {
            tile.Value.gameObject.SetActive(false);
        }

        tapUI.gameObject.SetActive(false);
        leftClickUI.gameObject.SetActive(false);
        arrowUI.gameObject.SetActive(false);

        foreach (KeyValuePair<FTUEDragDirection, Transform> tile in uiDragPointers)
        {
            tile.Value.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        SetFocusPointerElement();
    }

    /// <summary>
    /// In landscape the click hand is used and in portrait the tap hand, unless the settings ask
    /// for a drag, which swaps in the direction's drag hand for both world and UI.
    /// </summary>
    private void SetFocusPointerElement()
    {
        bool isLandscape = GameManager.IsLandscapeAspectRatio();

        focusPointer = isLandscape ? leftClick : tap;
        focusPointerUI = isLandscape ? leftClickUI : tapUI;

        // if there are indicator settings and specific drag directions
        if (indicatorSettings != null && indicatorSettings.isDrag)
        {
            focusPointer = dragPointers[indicatorSettings.dragDirection];
            focusPointerUI = uiDragPointers[indicatorSettings.dragDirection];
        }
    }

    /// <summary>
    /// Only later Set* calls use the newly chosen pointer; a pointer that is already placed stays
    /// where it is.
    /// </summary>
    public void SetIndicatorSettings(FTUEGuidanceImageSettings settings)
    {
        indicatorSettings = settings;
        SetFocusPointerElement();
    }

    /// <summary>
    /// Unlike SetFocusPos, this passes ignoreSettings, so the offset, rotation, scale and flip
    /// settings are not applied to card targets. If the pointer is already under the target, it is
    /// only shown again.
    /// </summary>
    public void SetFocusCard(Transform target)
    {
        if (focusPointer.parent != target)
        {
            ResetIndicator(focusPointer, this.transform);
            SetFocusPointer(focusPointer, target, true);
        }
        focusPointer.gameObject.SetActive(true);
    }

    public void SetFocusPos(Transform target)
    {
        if (focusPointer.parent != target)
        {
            ResetIndicator(focusPointer, this.transform);
            SetFocusPointer(focusPointer, target);
        }
        focusPointer.gameObject.SetActive(true);
    }

    /// <summary>
    /// The world focus pointer is also sent home, so a world pointer and a UI pointer never show at
    /// the same time after this call.
    /// </summary>
    public void SetFocusPosOnUI(Transform target)
    {
        if (focusPointerUI.parent != target)
        {
            ResetIndicator(focusPointer, this.transform);
            ResetIndicator(focusPointerUI, canvasParent);
            SetFocusPointer(focusPointerUI, target);
        }
        focusPointerUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// SetParent with false keeps the pointer's local values, which the next lines then overwrite.
    /// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so the average of
    /// corners 0 and 2 is the rect's centre: corners (0,0) and (100,50) give (50,25). A non-rect
    /// target instead gets the pointer at its pivot.
    /// </summary>
    private void SetFocusPointer(Transform indicator, Transform target, bool ignoreSettings = false)
    {
        indicator.SetParent(target, false);

        if (target is RectTransform rTarget)
        {
            rTarget.GetWorldCorners(worldCorners);
            indicator.position = (worldCorners[0] + worldCorners[2]) / 2f;
        }
        else
        {
            indicator.localPosition = Vector3.zero;
        }
        indicator.gameObject.SetLayerOnAll(target.gameObject.layer);
        if (!ignoreSettings)
        {
            ApplyIndicatorSettings(indicator);
        }
    }

    /// <summary>
    /// The world focus pointer is hidden first, so the arrow and the hand never point at the same
    /// time.
    /// </summary>
    public void SetArrowPos(Transform target)
    {
        if (arrow.parent != target)
        {
            ResetIndicator(focusPointer, this.transform);
            ResetIndicator(arrow, this.transform);
            SetArrow(arrow, target);
        }
        arrow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only the world arrow is sent home here, and a world focus pointer stays where it is.
    /// </summary>
    public void SetArrowPosOnUI(Transform target)
    {
        if (arrowUI.parent != target)
        {
            ResetIndicator(arrow, this.transform);
            ResetIndicator(arrowUI, canvasParent);
            SetArrow(arrowUI, target);
        }
        arrowUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// The arrow goes to the midpoint of the target's bottom edge (corners 0 and 3), except for
    /// layout rows and text, where trailing space would move that point.
    /// </summary>
    private void SetArrow(Transform indicator, Transform target)
    {
        indicator.SetParent(target, false);

        if (target is RectTransform rTarget)
        {
            if (target.GetComponent<HorizontalLayoutGroup>() != null)
            {
                // text has additional space that makes the end not look like the end
                // get the second to last child
                if (target.childCount > 1)
                {
                    // Spans from the first child's bottom-left to the second-to-last child's
                    // bottom-right. With bottom-left x=0 and bottom-right x=80, the arrow sits at
                    // x=40. With exactly two children both corners come from child 0. If either
                    // child is not a RectTransform, the arrow keeps the local position SetParent
                    // left it.
                    if (target.GetChild(0) is RectTransform firstChild
                        && target.GetChild(target.childCount - 2) is RectTransform lastChild)
                    {
                        firstChild.GetWorldCorners(worldCorners);
                        lastChild.GetWorldCorners(worldCornersLastElement);
                        indicator.position = (worldCorners[0] + worldCornersLastElement[3]) / 2f;
                    }
                }
                else
                {
                    rTarget.GetWorldCorners(worldCorners);
                    indicator.position = (worldCorners[0] + worldCorners[3]) / 2f;
                }
            }
            else if (target.GetComponent<TMPro.TextMeshProUGUI>() != null)
            {
                // text has additional space that makes the end not look like the end
                // set the anchor to the midpoint of the glyphs
                indicator.localPosition = target.GetComponent<TMPro.TextMeshProUGUI>().textBounds.center;
            }
            else
            {
                rTarget.GetWorldCorners(worldCorners);
                indicator.position = (worldCorners[0] + worldCorners[3]) / 2f;
            }
        }
        else
        {
            indicator.localPosition = Vector3.zero;
        }
        indicator.gameObject.SetLayerOnAll(target.gameObject.layer);

        ApplyIndicatorSettings(indicator);
    }

    /// <summary>
    /// Only the first active target is used. If none is active, nothing changes and any earlier
    /// arrow stays as it was.
    /// </summary>
    public void SetArrowPosToFirstActiveTargetInList(List<Transform> targetList)
    {
        foreach (Transform target in targetList)
        {
            if (target.gameObject.activeInHierarchy)
            {
                SetArrowPos(target);
                return;
            }
        }
    }

    public void SetArrowPosOnUIToFirstActiveTargetInList(List<Transform> targetList)
    {
        foreach (Transform target in targetList)
        {
            if (target.gameObject.activeInHierarchy)
            {
                SetArrowPosOnUI(target);
                return;
            }
        }
    }

    /// <summary>
    /// Both world pointers go back under this object and both UI pointers under canvasParent.
    /// </summary>
    public void DisablePointers()
    {
        ResetIndicator(focusPointer, this.transform);
        ResetIndicator(arrow, this.transform);
        ResetIndicator(focusPointerUI, canvasParent);
        ResetIndicator(arrowUI, canvasParent);
    }

    /// <summary>
    /// The offset is added after centring, and the rotation replaces the rotation around Z. Scale
    /// uses the absolute X, so an earlier flip does not invert the result: with X at -1, scale 1.5
    /// and flip set, the result is (-1.5, 1.5, 1).
    /// </summary>
    private void ApplyIndicatorSettings(Transform indicator)
    {
        if (indicatorSettings != null)
        {
            indicator.localPosition += (Vector3)indicatorSettings.offset;
            indicator.localEulerAngles = new Vector3(0f, 0f, indicatorSettings.rotation);

            float scale = Mathf.Abs(indicator.localScale.x) * indicatorSettings.scale;
            indicator.localScale = new Vector3(indicatorSettings.flip ? -scale : scale, scale, 1f);
        }
    }

    /// <summary>
    /// Nothing happens, not even hiding, when the indicator is already under parent. After a move,
    /// position, rotation and scale return to neutral so the next placement starts from scale one.
    /// </summary>
    private void ResetIndicator(Transform indicator, Transform parent)
    {
        if (indicator.parent != parent)
        {
            indicator.SetParent(parent, true);
            indicator.localPosition = Vector3.zero;
            indicator.rotation = Quaternion.identity;
            indicator.localScale = Vector3.one;
            indicator.gameObject.SetActive(false);
        }
    }

    [System.Serializable]
    public class DragDir2TransformMap : ReorderableDictionary<FTUEDragDirection, Transform, DragDir2TransformMap.Kvp>
    {
        [System.Serializable] public class Kvp : BKvp { }

        /// <summary>
        /// When a duplicate key is added, the next enum value is used instead: a duplicate 2
        /// becomes 3.
        /// </summary>
        public override FTUEDragDirection GetUniqueKey(FTUEDragDirection duplicateKey)
        {
            return duplicateKey + 1;
        }
    }

    #region used to store some vector data to aviod GC
    /// <summary>
    /// Both buffers hold four entries because GetWorldCorners writes four corners.
    /// </summary>
    private Vector3[] worldCorners = new Vector3[4];
    private Vector3[] worldCornersLastElement = new Vector3[4];
    #endregion
}

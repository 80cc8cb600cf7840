// Stand-in for the Unity engine: CanvasScaler, Mask, RectMask2D and GraphicRaycaster (settings kept; the raycaster hit-tests graphics' rectangles).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        internal override int sortOrder
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas == null ? 0 : canvas.sortingOrder;
            }
        }

        // Hits the active raycast-target graphics under this object that contain the point, topmost (last drawn) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                // Only raycastTarget, activity, the rectangle and canvas groups filter hits here,
                // unlike Unity, where a Mask or RectMask2D above the graphic also rejects points
                // outside its area.
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null
                    || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)
                    || !CanvasGroup.AllowedBy(g.transform, cg => cg.blocksRaycasts))
                    continue;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, eventData.position, cam, out Vector3 world);
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, world),
                    worldPosition = world,
                    screenPosition = eventData.position
                });
            }
        }
    }
}

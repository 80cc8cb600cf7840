// Stand-in for the Unity engine: layout groups (settings kept; preferred sizes summed from the children, nothing is moved).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        public virtual float preferredWidth => padding.horizontal;

        public virtual float preferredHeight => padding.vertical;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        // Preferred size of each active child along one axis (a LayoutElement's preferred size wins).
        protected float SumChildren(int axis, float spacing, bool along)
        {
            float total = 0f;
            int count = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy || !(child is RectTransform rt))
                    continue;
                var le = child.GetComponent<LayoutElement>();
                // A child without a LayoutElement counts its current rectangle here, unlike Unity,
                // which asks the child's own layout elements, such as a Text's preferred size.
                float size = axis == 0 ? rt.rect.width : rt.rect.height;
                float pref = le == null ? -1f : axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (pref >= 0f)
                    size = pref;
                total = along ? total + size : Mathf.Max(total, size);
                count++;
            }
            return along && count > 1 ? total + spacing * (count - 1) : total;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth => padding.horizontal + SumChildren(0, spacing, true);
        public override float preferredHeight => padding.vertical + SumChildren(1, spacing, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth => padding.horizontal + SumChildren(0, spacing, false);
        public override float preferredHeight => padding.vertical + SumChildren(1, spacing, true);
    }

    /// <summary>
    /// preferredWidth and preferredHeight are padding only here, unlike Unity, where the grid's
    /// cell size, spacing and child count add to them.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        // Nothing is laid out here: positions and sizes stay as they were set.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}

/*
 * Fades an up arrow and a down arrow on a scroll view according to how far its content is
 * scrolled, and hides both when the content fits in the window. References are cached in Start, so
 * UpdateIndicators must not run before Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class AttackOverlayScrollIndicators : MonoBehaviour
{
    [Header("DesignerVariables")]
    [SerializeField]
    private float threshold = .25f;

    [Header("Internal References")]
    [SerializeField]
    private CanvasGroup pointUp;
    [SerializeField]
    private CanvasGroup pointDown;

    private RectTransform windowRect;
    private ScrollRect mScroller;
    private RectTransform scrollContents;
    private float scrollYPos;

    private void Start()
    {
        windowRect = GetComponent<RectTransform>();
        mScroller = GetComponent<ScrollRect>();
        scrollContents = mScroller.content;
    }


    public void UpdateIndicators()
    {
        if (windowRect.rect.height > scrollContents.rect.height)
        {
            pointUp.alpha = 0;
            pointDown.alpha = 0;
            return;
        }

        scrollYPos = scrollContents.anchoredPosition.y;

        // The up arrow fades in over the first threshold units of scroll: with threshold 0.25 and
        // y 0.125, alpha is 0.5.
        pointUp.alpha = Mathf.InverseLerp(0, threshold, scrollYPos);
        // The down arrow fades out over the last threshold units: content height 10 and y 9.875
        // give 1 - InverseLerp(9.75, 10, 9.875) = 0.5.
        pointDown.alpha = 1 - Mathf.InverseLerp(scrollContents.sizeDelta.y - threshold, scrollContents.sizeDelta.y, scrollYPos);
    }
}

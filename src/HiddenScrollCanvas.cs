/*
 * Fades its CanvasGroup in as the linked ScrollRect's content moves upward, reading the content
 * position on each scroll event.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class HiddenScrollCanvas : MonoBehaviour {

    [SerializeField]
    private ScrollRect scroller;
    [SerializeField]
    private int maxVisibleHeight = 1;

    private CanvasGroup myCanvasGroup;
    private RectTransform content;
    private float prevContentPosY;

    // Use this for initialization
    void Start () {
        myCanvasGroup = GetComponent<CanvasGroup>();
        

        if (scroller != null)
        {
            content = scroller.content;
            scroller.onValueChanged.AddListener(OnScroll);
        }

    }

    public void OnScroll(Vector2 normalizedScrollPos)
    {
        // Alpha is content y divided by maxVisibleHeight, clamped to 0..1. With 200, a y of 50
        // gives 0.25, a y of 300 gives 1, and a negative y gives 0.
        myCanvasGroup.alpha = Mathf.Clamp(content.anchoredPosition.y / maxVisibleHeight, 0, 1);
    }
}

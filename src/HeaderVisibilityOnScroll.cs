// The game's own UI: shows a header while its scroller is at the top and hides it once the content is scrolled down.
using UnityEngine;
using UnityEngine.UI;

public class HeaderVisibilityOnScroll : MonoBehaviour
{
    [SerializeField] private GameObject header;
    [SerializeField] private ScrollRect scroller;
    [SerializeField] private float visibleAboveNormalizedPosition = 0.98f;

    private void OnEnable()
    {
        if (scroller) Listen(scroller);
    }

    private void OnDisable()
    {
        if (scroller) scroller.onValueChanged.RemoveListener(OnScrolled);
    }

    /// <summary>
    /// Follows another scroller from now on, showing the header for its current position.
    /// </summary>
    public void SetNewScroller(ScrollRect newScroller)
    {
        if (scroller) scroller.onValueChanged.RemoveListener(OnScrolled);
        scroller = newScroller;
        if (scroller && isActiveAndEnabled) Listen(scroller);
    }

    private void Listen(ScrollRect rect)
    {
        rect.onValueChanged.RemoveListener(OnScrolled);
        rect.onValueChanged.AddListener(OnScrolled);
        OnScrolled(rect.normalizedPosition);
    }

    private void OnScrolled(Vector2 normalizedPosition)
    {
        if (header) header.SetActive(normalizedPosition.y >= visibleAboveNormalizedPosition);
    }
}

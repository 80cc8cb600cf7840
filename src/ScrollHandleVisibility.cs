/*
 * Hides the vertical scrollbar handle of a ScrollRect until the user drags it, then fades it out
 * after the drag. Start records the handle's colour and makes it transparent. OnBeginDrag stops
 * any fade in progress and restores full colour. OnEndDrag starts FadeOutHandle, which waits until
 * the drag is over and the scroll velocity has dropped below beginFadeThreshold. It then lerps the
 * alpha to zero over fadeDuration seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollHandleVisibility : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public float beginFadeThreshold = 5f;
    public float fadeDuration = 0.25f;

    private Image scrollHandle;
    Color32 startColor = Color.white;
    Color32 endColor = Color.white;
    ScrollRect m_scroller;

    private bool isDragging = false;
    private Coroutine fadeCoroutine;

    private void Start()
    {
        m_scroller = GetComponent<ScrollRect>();
        scrollHandle = m_scroller.verticalScrollbar.handleRect.GetComponent<Image>();

        startColor = scrollHandle.color;
        // Keeps the same RGB with zero alpha, so the fade only changes transparency.
        endColor = new Color32(startColor.r, startColor.g, startColor.b, 0);
        scrollHandle.color = endColor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Start must have run first, since it looks up the handle image.
        if (scrollHandle == null) return;

        if(fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }

        scrollHandle.color = startColor;
        isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (scrollHandle == null) return;


        fadeCoroutine = StartCoroutine(FadeOutHandle());
        isDragging = false;
    }

    public IEnumerator FadeOutHandle()
    {
        // The condition is first checked on a later frame, after OnEndDrag has cleared isDragging.
        // A new drag before this point stops the coroutine through OnBeginDrag.
        yield return new WaitUntil(() => m_scroller.velocity.magnitude < beginFadeThreshold && !isDragging);

        for (float i = 0f; i < fadeDuration; i += Time.smoothDeltaTime)
        {
            scrollHandle.color = Color.Lerp(startColor, endColor, i / fadeDuration);
            yield return null;
        }

        scrollHandle.color = endColor;
        fadeCoroutine = null;
    }
}

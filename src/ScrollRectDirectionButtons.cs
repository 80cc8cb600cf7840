/*
 * Lets held buttons scroll a ScrollRect step by step. Increment and DecrementScrollOvertime set a
 * held flag and restart one shared coroutine. On each interval, that coroutine shifts the
 * content's anchored position by scrollDist and clamps the normalized position to 0..1.
 * EndBtnHeldDown clears the flag, so the loop exits at its next check. The axis follows the
 * ScrollRect's vertical setting, which is read once in Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectDirectionButtons : MonoBehaviour
{
    private ScrollRect scroller;
    private RectTransform scrollContent;
    private float scrollDist = 100f;
    private bool isVertical;

    private bool scrollBtnHeldDown;
    private Coroutine btnHeldDownCo;

    private WaitForSeconds wfs = new WaitForSeconds(.1f);

    private void Start()
    {
        scroller = GetComponent<ScrollRect>();
        scrollContent = scroller.content;
        isVertical = scroller.vertical;

        // Replaces the 0.1 s default and shrinks the interval as sensitivity grows. A sensitivity
        // of 1 gives 0.5 s between steps, and a sensitivity of 5 gives 0.1 s.
        wfs = new WaitForSeconds(0.5f / scroller.scrollSensitivity);
    }

    private void ChangeScrollPosition(float delta)
    {
        if (isVertical)
        {
            scrollContent.SetAnchoredPosY(scrollContent.anchoredPosition.y + delta);

            // Moving the anchored position can push the content past either end. Snapping the
            // normalized position back to 0 or 1 keeps it within the scrollable range.
            if(scroller.verticalNormalizedPosition < 0f)
            {
                scroller.verticalNormalizedPosition = 0f;
            }
            else if (scroller.verticalNormalizedPosition > 1f)
            {
                scroller.verticalNormalizedPosition = 1f;
            }

        }
        else
        {
            scrollContent.SetAnchoredPosX(scrollContent.anchoredPosition.x + delta);

            if (scroller.horizontalNormalizedPosition < 0f)
            {
                scroller.horizontalNormalizedPosition = 0f;
            }
            else if (scroller.horizontalNormalizedPosition > 1f)
            {
                scroller.horizontalNormalizedPosition = 1f;
            }
        }
    }


    public void IncrementScrollOvertime()
    {
        scrollBtnHeldDown = true;

        // Stops any earlier repeat loop first, so only one direction is ever stepping at a time.
        if (btnHeldDownCo != null)
        {
            StopCoroutine(btnHeldDownCo);
        }

        btnHeldDownCo = StartCoroutine(ScrollBtnHeldUp());
    }

    public void DecrementScrollOvertime()
    {
        scrollBtnHeldDown = true;

        if (btnHeldDownCo != null)
        {
            StopCoroutine(btnHeldDownCo);
        }

        btnHeldDownCo = StartCoroutine(ScrollBtnHeldDown());
    }

    /// <summary>
    /// The running loop sees the cleared flag after its current wait and exits without applying
    /// another step.
    /// </summary>
    public void EndBtnHeldDown()
    {
        scrollBtnHeldDown = false;
    }

    IEnumerator ScrollBtnHeldUp()
    {
        while(scrollBtnHeldDown)
        {
            ChangeScrollPosition(scrollDist);
            yield return wfs;
        }

        btnHeldDownCo = null;
    }

    IEnumerator ScrollBtnHeldDown()
    {
        while(scrollBtnHeldDown)
        {
            ChangeScrollPosition(-scrollDist);
            yield return wfs;
        }

        btnHeldDownCo = null;
    }
}

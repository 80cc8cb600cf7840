/*
 * Keeps a horizontal scrolling row of pooled card destination slots and scrolls the content so the
 * first empty slot stays visible. AutoScrollToNextEmptySlot may start two coroutines that share
 * the Coroutine fields: one scrolls at once, and the other waits a frame and then until the first
 * finishes, looks up the slot again and scrolls to it.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Beta.Preparation.CardPool;
using LANNOLIX.TextureUtilities;
using UnityEngine;
using UnityEngine.UI;

public class CardSelectionListDestination : CardSelectionDestination
{
    [SerializeField]
    RectTransform slotParent;
    [SerializeField]
    CardSelectionDestinationSlot slotPrefab;
    [SerializeField]
    ScrollRect scroller;
    [SerializeField]
    CardScrollPanelRegion layout;

    /// <summary>
    /// Each field is cleared by its coroutine's completion callback or by StopAllAutoScrolling; the
    /// second coroutine polls the first one's field so the two scrolls never overlap.
    /// </summary>
    Coroutine autoScrollToCurrSlotCoroutine = null;
    Coroutine autoScrollToNextSlotCoroutine = null;

    protected override List<CardSelectionDestinationSlot> CreateSlots(int numSlots)
    {
        // The pool only grows and slots are never destroyed, so asking for 3 slots after 5 keeps
        // all 5 and deactivates the last 2; the returned list includes those inactive extras.
        while (createdSlots.Count < numSlots)
        {
            var createdSlot = Instantiate(slotPrefab, slotParent);
            createdSlots.Add(createdSlot);
        }

        int justSet = 0;
        for (; justSet < numSlots; justSet++)
        {
            createdSlots[justSet].gameObject.SetActive(true);
        }

        for (; justSet < createdSlots.Count; justSet++)
        {
            createdSlots[justSet].gameObject.SetActive(false);
        }

        return createdSlots;
    }

    protected override void ForceUpdateLayout()
    {
        LayoutRebuilder.MarkLayoutForRebuild(slotParent);
        // Zero snaps the content back to its left end after the slots change.
        scroller.horizontalNormalizedPosition = 0f;
    }

    public override void StopAllAutoScrolling()
    {
        if (autoScrollToCurrSlotCoroutine != null)
        {
            StopCoroutine(autoScrollToCurrSlotCoroutine);
            autoScrollToCurrSlotCoroutine = null;
        }
        
        if (autoScrollToNextSlotCoroutine != null)
        {
            StopCoroutine(autoScrollToNextSlotCoroutine);
            autoScrollToNextSlotCoroutine = null;
        }
    }

    protected override void AutoScrollToNextEmptySlot()
    {
        var lastSlotBeforeEmpty = (CardRectTransformMover)GetFirstEmptySlot();
        if (lastSlotBeforeEmpty == null)
            return;

        // Scroll now only if part of the slot lies outside the viewport; the second coroutine
        // looks the slot up again after a frame, so it follows any change made in the meantime.
        if (!IsLastSlotLeftEdgeInViewport(lastSlotBeforeEmpty) || (!IsLastSlotRightEdgeInViewport(lastSlotBeforeEmpty)))
            autoScrollToCurrSlotCoroutine = StartCoroutine(ScrollContentToPosition(false, () => { autoScrollToCurrSlotCoroutine = null; }));
        else
            autoScrollToCurrSlotCoroutine = null;

        autoScrollToNextSlotCoroutine = StartCoroutine(ScrollContentToPosition(true, () => { autoScrollToNextSlotCoroutine = null; }));
    }

    private bool IsLastSlotRightEdgeInViewport(CardRectTransformMover slot)
    {
        if (scroller.content.rect.width <= scroller.viewport.rect.width) //enitre content is in viewport
            return true;

        var slotRightEdgePos = GetSlotRightEdgePos(slot);
        var viewportWidth = scroller.viewport.rect.width;
        // Example: with a viewport 800 wide and the slot's right edge at 900, content x must be
        // below -100 for that edge to show.
        return scroller.content.anchoredPosition.x < (viewportWidth - slotRightEdgePos);
    }

    private bool IsLastSlotLeftEdgeInViewport(CardRectTransformMover slot)
    {
        if (scroller.content.rect.width <= scroller.viewport.rect.width) //enitre content is in viewport
            return true;

        var slotLeftEdgePos = GetSlotLeftEdgePos(slot);        
        // Example: a slot whose left edge is at 300 needs content x above -300.
        return -slotLeftEdgePos < scroller.content.anchoredPosition.x;
    }

    /// <summary>
    /// With the numbers above this gives -100, which puts the slot's right edge on the viewport's
    /// right edge; the edge helpers treat anchoredPosition.x as the slot's centre.
    /// </summary>
    private float GetContentPositionToAlignSlotRightEdge(CardRectTransformMover slot) => scroller.viewport.rect.width - GetSlotRightEdgePos(slot);
    
    private float GetContentPositionToAlignSlotLeftEdge(CardRectTransformMover slot) => -GetSlotLeftEdgePos(slot);
    private static float GetSlotRightEdgePos(CardRectTransformMover slot) => slot.MyRect.anchoredPosition.x + (slot.MyRect.rect.width / 2);
    private static float GetSlotLeftEdgePos(CardRectTransformMover slot)  => slot.MyRect.anchoredPosition.x - (slot.MyRect.rect.width / 2);

    IEnumerator ScrollContentToPosition(bool waitAFrame, System.Action scrollComplete)
    {
        if (waitAFrame)
        {
            yield return null;
            while (autoScrollToCurrSlotCoroutine != null)
                yield return null;
        }

        var lastSlotBeforeEmpty = (CardRectTransformMover)GetFirstEmptySlot();
        if (lastSlotBeforeEmpty == null)
            yield break;

        float targetValue = 0;
        // The right edge is tested first, so a slot that is wider than the viewport ends up
        // right-aligned.
        if (!IsLastSlotRightEdgeInViewport(lastSlotBeforeEmpty)) 
            targetValue = GetContentPositionToAlignSlotRightEdge(lastSlotBeforeEmpty);
        else if (!IsLastSlotLeftEdgeInViewport(lastSlotBeforeEmpty))
            targetValue = GetContentPositionToAlignSlotLeftEdge(lastSlotBeforeEmpty);
        else
            yield break;

        float scrollDuration = .25f;
        float startPos = scroller.content.anchoredPosition.x;
        // Eases linearly over a quarter second, but the loop can stop before t reaches 1, so the
        // position is set to the exact target afterwards.
        for (float t = 0; t < scrollDuration; t+= Time.smoothDeltaTime)
        {
            scroller.content.SetAnchoredPosX(Mathf.Lerp(startPos, targetValue, t / scrollDuration));
            yield return null;
        }

        scroller.content.SetAnchoredPosX(targetValue);
        scrollComplete();
    }

    protected override void SetScrollVelocity(float velocity)
    {
        layout.SetVel(velocity);
    }

    protected override void DisableScrolling()
    {
        // Clearing the velocity stops leftover inertia from moving the content when scrolling is
        // enabled again.
        scroller.velocity = Vector2.zero;
        scroller.enabled = false;
    }

    protected override void EnableScrolling()
    {
        scroller.enabled = true;
    }
}

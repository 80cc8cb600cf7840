// The game's own UI: a horizontal carousel of slots that scrolls by drag or towards a slot, telling each slot where it sits.
using System.Collections.Generic;
using UnityEngine;

public class CarouselLayout : MonoBehaviour
{
    [SerializeField] private RectTransform viewport;
    [SerializeField] private RectTransform content;
    [SerializeField] private MonoBehaviour slotPrefab;
    [SerializeField] private float slotSpacing = 200f;
    [SerializeField] private float autoScrollSpeed = 10f;

    private readonly List<RectTransform> cells = new List<RectTransform>();
    private readonly List<ICarouselSlotUpdateListener> slots = new List<ICarouselSlotUpdateListener>();
    private readonly List<bool> slotVisibility = new List<bool>();
    private float scrollIndex;
    private int? autoScrollTarget;
    private bool isPaused;

    private RectTransform Content => content ? content : (RectTransform)transform;

    /// <summary>
    /// Keeps the first slots, adds new ones from the prefab or removes the last ones, and returns all slots in order.
    /// </summary>
    public List<ICarouselSlotUpdateListener> SetElementCount(int count)
    {
        count = Mathf.Max(0, count);
        while (slots.Count > count)
        {
            int last = slots.Count - 1;
            slots[last].PreSlotDeletion();
            Destroy(cells[last].gameObject);
            cells.RemoveAt(last);
            slots.RemoveAt(last);
            slotVisibility.RemoveAt(last);
        }

        while (slots.Count < count)
        {
            RectTransform cell = (RectTransform)new GameObject("CarouselCell" + slots.Count, typeof(RectTransform)).transform;
            cell.SetParent(Content, false);
            MonoBehaviour slot = Instantiate(slotPrefab, cell, false);
            cells.Add(cell);
            slots.Add(slot as ICarouselSlotUpdateListener);
            slotVisibility.Add(true);
            slots[slots.Count - 1]?.Setup();
        }

        scrollIndex = Mathf.Clamp(scrollIndex, 0, Mathf.Max(0, count - 1));
        RefreshPositions();
        return new List<ICarouselSlotUpdateListener>(slots);
    }

    public void ClearAllSlots()
    {
        SetElementCount(0);
    }

    public void Pause()
    {
        isPaused = true;
    }

    public void Resume()
    {
        isPaused = false;
    }

    public void StopAutoScroll()
    {
        autoScrollTarget = null;
    }

    /// <summary>
    /// Scrolls over the next frames until the slot is centred; an index outside the slots is ignored.
    /// </summary>
    public void ScrollToCenterSlotIndex(int index)
    {
        if (index < 0 || index >= slots.Count) return;
        autoScrollTarget = index;
    }

    public void ResetScrollPosition()
    {
        autoScrollTarget = null;
        scrollIndex = 0;
        RefreshPositions();
    }

    /// <summary>
    /// Scrolls as a drag of that many pixels would, unless paused.
    /// </summary>
    public void RefreshPositionWithFakeDrag(float dragDeltaX)
    {
        if (isPaused || slots.Count == 0) return;
        autoScrollTarget = null;
        scrollIndex = Mathf.Clamp(scrollIndex - dragDeltaX / slotSpacing, 0, slots.Count - 1);
        RefreshPositions();
    }

    private void Update()
    {
        if (isPaused || !autoScrollTarget.HasValue) return;
        scrollIndex = Mathf.MoveTowards(scrollIndex, autoScrollTarget.Value, autoScrollSpeed * Time.deltaTime);
        if (Mathf.Approximately(scrollIndex, autoScrollTarget.Value)) autoScrollTarget = null;
        RefreshPositions();
    }

    /// <summary>
    /// Places each slot and reports its position across the view, 0 at the left edge, 0.5 centred, 1 at the right edge.
    /// </summary>
    private void RefreshPositions()
    {
        float viewWidth = viewport && viewport.rect.width > 0 ? viewport.rect.width : slotSpacing * 3f;
        for (int i = 0; i < slots.Count; i++)
        {
            float offset = (i - scrollIndex) * slotSpacing;
            cells[i].anchoredPosition = new Vector2(offset, 0f);
            if (slots[i] == null) continue;
            float normalized = 0.5f + offset / viewWidth;
            bool visible = normalized >= 0f && normalized <= 1f;
            if (visible != slotVisibility[i])
            {
                slotVisibility[i] = visible;
                slots[i].VisibilityChanged(visible);
            }
            slots[i].ScrollPositionChanged(normalized);
        }
    }
}

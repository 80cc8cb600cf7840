// Replacement for the EnhancedScroller plug-in: asks its delegate for cells and keeps the cell views in view.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// Setting Delegate defers a reload to the next Update. ReloadData recycles the active views,
    /// builds an offset per cell plus a final content-end entry from the delegate's sizes, resizes
    /// the content and sets the scroll position. SetScrollPosition clamps the position and pushes
    /// the normalized value into the ScrollRect under a flag, so the change event does not echo
    /// back. It then recycles views outside the visible index range and fetches missing ones from
    /// the delegate, placing each at its offset. GetCellView reuses recycled views by cell
    /// identifier.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class EnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum { Vertical, Horizontal }
        public enum CellViewPositionEnum { Before, After }
        public enum TweenType { immediate, linear }

        public ScrollDirectionEnum scrollDirection;
        public float spacing;
        public RectOffset padding = new RectOffset();
        public ScrollerScrolledDelegate scrollerScrolled;
        public CellViewWillRecycleDelegate cellViewWillRecycle;

        [NonSerialized] IEnhancedScrollerDelegate scrollerDelegate;
        [NonSerialized] SmallList<EnhancedScrollerCellView> activeViews;
        [NonSerialized] List<EnhancedScrollerCellView> recycled;
        [NonSerialized] List<float> offsets, sizes;
        [NonSerialized] float scrollPosition;
        [NonSerialized] ScrollRect scrollRect;
        [NonSerialized] Tween jumpTween;
        [NonSerialized] bool settingRect;
        [NonSerialized] bool reloadPending;

        /// <summary>A new delegate's cells are loaded on the scroller's next update.</summary>
        public IEnhancedScrollerDelegate Delegate
        {
            get => scrollerDelegate;
            set
            {
                scrollerDelegate = value;
                reloadPending = true;
            }
        }

        public ScrollRect ScrollRect => scrollRect != null ? scrollRect : (scrollRect = GetComponent<ScrollRect>());
        public SmallList<EnhancedScrollerCellView> ActiveCellViews => activeViews ??= new SmallList<EnhancedScrollerCellView>();
        public float ScrollSize => Math.Max(0f, ContentSize - ViewportSize);

        public float ScrollPosition
        {
            get => scrollPosition;
            set => SetScrollPosition(value);
        }

        bool Vertical => scrollDirection == ScrollDirectionEnum.Vertical;
        float ContentSize => offsets == null || offsets.Count == 0 ? 0f : offsets[offsets.Count - 1];
        Transform Container => ScrollRect != null && ScrollRect.content != null ? ScrollRect.content : transform;
        List<EnhancedScrollerCellView> Recycled => recycled ??= new List<EnhancedScrollerCellView>();

        float ViewportSize
        {
            get
            {
                RectTransform rt = ScrollRect != null && ScrollRect.viewport != null ? ScrollRect.viewport : transform as RectTransform;
                return rt == null ? 0f : Vertical ? rt.rect.height : rt.rect.width;
            }
        }

        void Awake()
        {
            if (ScrollRect != null) ScrollRect.onValueChanged.AddListener(OnScrollRectChanged);
        }

        void Update()
        {
            if (reloadPending) ReloadData();
        }

        public void ReloadData(float scrollPositionFactor = 0f)
        {
            reloadPending = false;
            RecycleAll();
            Measure();
            SetScrollPosition(scrollPositionFactor * ScrollSize);
        }

        public void RefreshActiveCellViews()
        {
            for (int i = 0; i < ActiveCellViews.Count; i++) ActiveCellViews[i].RefreshCellView();
        }

        public void ClearAll()
        {
            for (int i = 0; i < ActiveCellViews.Count; i++)
                if (ActiveCellViews[i] != null) Destroy(ActiveCellViews[i].gameObject);
            foreach (EnhancedScrollerCellView view in Recycled)
                if (view != null) Destroy(view.gameObject);
            ActiveCellViews.Clear();
            Recycled.Clear();
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            string id = string.IsNullOrEmpty(cellPrefab.cellIdentifier) ? cellPrefab.name : cellPrefab.cellIdentifier;
            Recycled.RemoveAll(v => v == null);
            int index = Recycled.FindIndex(v => v.cellIdentifier == id);
            if (index >= 0)
            {
                EnhancedScrollerCellView reused = Recycled[index];
                Recycled.RemoveAt(index);
                return reused;
            }
            EnhancedScrollerCellView view = Instantiate(cellPrefab, Container);
            view.cellIdentifier = id;
            return view;
        }

        public float GetScrollPositionForDataIndex(int dataIndex, CellViewPositionEnum insertPosition)
        {
            if (offsets == null) Measure();
            if (sizes.Count == 0) return 0f;
            dataIndex = Mathf.Clamp(dataIndex, 0, sizes.Count - 1);
            return offsets[dataIndex] + (insertPosition == CellViewPositionEnum.After ? sizes[dataIndex] : 0f);
        }

        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
        {
            if (offsets == null) Measure();
            jumpTween.Kill();
            if (sizes.Count == 0)
            {
                jumpComplete?.Invoke();
                return;
            }
            dataIndex = Mathf.Clamp(dataIndex, 0, sizes.Count - 1);
            float cellSize = sizes[dataIndex] + (useSpacing ? spacing : 0f);
            float target = offsets[dataIndex] + cellOffset * cellSize - scrollerOffset * ViewportSize;
            if (tweenType == TweenType.immediate || tweenTime <= 0f)
            {
                SetScrollPosition(target);
                jumpComplete?.Invoke();
                return;
            }
            jumpTween = DOTween.To(() => scrollPosition, SetScrollPosition, Mathf.Clamp(target, 0f, ScrollSize), tweenTime)
                .SetEase(Ease.Linear).SetTarget(this).OnComplete(() => jumpComplete?.Invoke());
        }

        public void StopBounce() => SetScrollPosition(scrollPosition);

        void Measure()
        {
            offsets = new List<float>();
            sizes = new List<float>();
            int count = scrollerDelegate == null ? 0 : scrollerDelegate.GetNumberOfCells(this);
            float pos = padding == null ? 0f : Vertical ? padding.top : padding.left;
            for (int i = 0; i < count; i++)
            {
                float size = scrollerDelegate.GetCellViewSize(this, i);
                offsets.Add(pos);
                sizes.Add(size);
                pos += size + (i < count - 1 ? spacing : 0f);
            }
            offsets.Add(pos + (padding == null ? 0f : Vertical ? padding.bottom : padding.right));
            if (Container is RectTransform content)
            {
                Vector2 s = content.sizeDelta;
                if (Vertical) s.y = ContentSize; else s.x = ContentSize;
                content.sizeDelta = s;
            }
        }

        void SetScrollPosition(float value)
        {
            if (offsets == null) Measure();
            scrollPosition = Mathf.Clamp(value, 0f, ScrollSize);
            float normalized = ScrollSize > 0f ? scrollPosition / ScrollSize : 0f;
            if (Vertical) normalized = 1f - normalized;
            if (ScrollRect != null)
            {
                settingRect = true;
                if (Vertical) ScrollRect.verticalNormalizedPosition = normalized;
                else ScrollRect.horizontalNormalizedPosition = normalized;
                settingRect = false;
            }
            UpdateVisible();
            scrollerScrolled?.Invoke(this, Vertical ? new Vector2(0f, normalized) : new Vector2(normalized, 0f), scrollPosition);
        }

        void OnScrollRectChanged(Vector2 normalizedPosition)
        {
            if (settingRect) return;
            float n = Vertical ? 1f - normalizedPosition.y : normalizedPosition.x;
            SetScrollPosition(n * ScrollSize);
        }

        void UpdateVisible()
        {
            int first = 0, last = sizes.Count - 1;
            float view = ViewportSize;
            if (view > 0f)
            {
                while (first < last && offsets[first] + sizes[first] <= scrollPosition) first++;
                while (last > first && offsets[last] >= scrollPosition + view) last--;
            }
            var kept = new List<EnhancedScrollerCellView>();
            for (int i = 0; i < ActiveCellViews.Count; i++)
            {
                EnhancedScrollerCellView v = ActiveCellViews[i];
                if (v == null) continue;
                if (v.dataIndex < first || v.dataIndex > last) Recycle(v);
                else kept.Add(v);
            }
            for (int i = first; i <= last && scrollerDelegate != null; i++)
            {
                if (kept.Exists(v => v.dataIndex == i)) continue;
                EnhancedScrollerCellView v = scrollerDelegate.GetCellView(this, i, i);
                if (v == null) continue;
                Place(v, i);
                kept.Add(v);
            }
            kept.Sort((a, b) => a.dataIndex.CompareTo(b.dataIndex));
            ActiveCellViews.Clear();
            foreach (EnhancedScrollerCellView v in kept) ActiveCellViews.Add(v);
        }

        void Place(EnhancedScrollerCellView view, int index)
        {
            view.dataIndex = index;
            view.cellIndex = index;
            view.active = true;
            view.transform.SetParent(Container, false);
            view.gameObject.SetActive(true);
            if (view.transform is RectTransform rt)
            {
                Vector2 pos = rt.anchoredPosition, size = rt.sizeDelta;
                if (Vertical) { pos.y = -offsets[index]; size.y = sizes[index]; }
                else { pos.x = offsets[index]; size.x = sizes[index]; }
                rt.anchoredPosition = pos;
                rt.sizeDelta = size;
            }
        }

        void Recycle(EnhancedScrollerCellView view)
        {
            cellViewWillRecycle?.Invoke(view);
            view.active = false;
            view.gameObject.SetActive(false);
            Recycled.Add(view);
        }

        void RecycleAll()
        {
            for (int i = 0; i < ActiveCellViews.Count; i++)
                if (ActiveCellViews[i] != null) Recycle(ActiveCellViews[i]);
            ActiveCellViews.Clear();
        }
    }
}

// Replacement for the EnhancedScroller plug-in: the cell view base, the delegate interface and callbacks.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// Cell views hold a reuse identifier, plus indices and an active flag the scroller sets.
    /// </summary>
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public string cellIdentifier;
        [System.NonSerialized] public int cellIndex;
        [System.NonSerialized] public int dataIndex;
        [System.NonSerialized] public bool active;

        public virtual void RefreshCellView()
        {
        }
    }

    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
    public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);
}

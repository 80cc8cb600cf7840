/*
 * Scroller cell that shows one tab label and reports its index to the callback given in Init when
 * clicked; before Init the index is -1 and clicks do nothing.
 */
using EnhancedUI.EnhancedScroller;
using System;
using TMPro;
using UnityEngine;

public class TabArrowsCellView : EnhancedScrollerCellView
{

    [SerializeField] TextMeshProUGUI labelTxt;

    private int index = -1;
    private Action<int> onClick;

    public override void RefreshCellView()
    {
        base.RefreshCellView();
    }

    public void Init(int index, string label, Action<int> onClick)
    {
        labelTxt.text = label;
        this.index = index;
        this.onClick = onClick;
    }

    public void Click()
    {
        onClick?.Invoke(index);
    }
}

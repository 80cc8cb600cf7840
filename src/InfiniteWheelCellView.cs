/*
 * Scroller cell that shows a text label and, on Click, passes the index given to Init to the
 * stored callback; before Init the index is -1 and the null callback makes Click do nothing.
 */
using System;
using TMPro;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using AD = LANNOLIX.Logging.LoggingDomain;

public class InfiniteWheelCellView : EnhancedScrollerCellView {
    [SerializeField]
    private TextMeshProUGUI labelTxt;
    
    private int index = -1;
    private Action<int> onClick;

    public override void RefreshCellView() {
        base.RefreshCellView();
    }

    public void Init(int index, string label, Action<int> onClick) {
        labelTxt.text = label;
        this.index = index;
        this.onClick = onClick;
    }

    public void Click() {
        onClick?.Invoke(index);
    }
}

/*
 * Scroller cell showing one tab label; Click reports the index given in Init to the stored
 * callback.
 */
using EnhancedUI.EnhancedScroller;
using LANNOLIX.Localization;
using LANNOLIX.Localization.Api;
using TMPro;
using UnityEngine;

// Cell view must inherit from EnhancedScrollerCellView
public class CardTabsCellView : EnhancedScrollerCellView
{
    [SerializeField] TextMeshProUGUI labelTxt;
    /// <summary>
    /// Stays -1 until Init; Click before Init does nothing because onClick is still null.
    /// </summary>
    private int index = -1;
    private System.Action<int> onClick;

    public override void RefreshCellView()
    {
        base.RefreshCellView();
    }

    public void Init(int index, string label, System.Action<int> onClick)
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

/*
 * One selectable filter tab that reports a value of type T to its GenericFilterGroup. Tabs already
 * placed under the group are linked by ConfigurePreExistingTab, and spawned tabs also get their
 * label id and value from ConfigureSpawnedTab. OnCategoryToggleChanged forwards a turn-on to the
 * group's broadcast.
 */
using System;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(RectTransform))]
public abstract class GenericFilterTab<T> : GenericFilterTabBase
{   
    #region Accessors
    public string FilterName => filterName;
    public T ReportedData => reportedData;
    
    /// <summary>
    /// Caches the ImprovedToggle from this object on first access.
    /// </summary>
    public ImprovedToggle Toggle
    {
        get
        {
            if (myToggle != null)
                return myToggle;

            return myToggle = GetComponent<ImprovedToggle>();
        }
    }
    
    public override Type GetReportedType()
    {
        return typeof(T);
    }
    
    #endregion
    
    #region SetupAPI
    
    public void ConfigurePreExistingTab(GenericFilterGroup<T> group)
    {
        parentSelector = group;
    }

    public void ConfigureSpawnedTab(GenericFilterGroup<T> group, string categoryNameLocID, string filterNameLocID, T reportedData)
    {
        parentSelector = group;
        categoryName = categoryNameLocID;
        filterName = filterNameLocID;
        this.reportedData = reportedData;
        SetLabels(-1);
    }

    public void SetTabPercentageSpan(float leftEdgePositionPct, float widthPct)
    {
        // The anchors are set to the given horizontal span, and the position and width delta are
        // zeroed, so the tab fills exactly that slice: left 0.25 with width 0.25 spans 0.25 to 0.5
        // of the parent.
        var rectTrans = ((RectTransform) transform);
        
        RectTransformExtensions.SetAnchorMinX(rectTrans, leftEdgePositionPct);
        RectTransformExtensions.SetAnchorMaxX(rectTrans, leftEdgePositionPct + widthPct);
        
        rectTrans.anchoredPosition = Vector2.zero;
        RectTransformExtensions.SetSizeDeltaX(rectTrans, 0);
    }
    
    public void OnCategoryToggleEnabled()
    {
        // A tab without a group does nothing.
        if(parentSelector)
            parentSelector.BroadcastReportedSelectionData(reportedData);
    }

    public void OnCategoryToggleChanged(bool isOn)
    {
        if(isOn)
            OnCategoryToggleEnabled();
    }

    public void SetLabels(int categoryCount)
    {   
        if(labelText)
            labelText.SetTextByID(categoryName);

        if (countText)
        {
            // A negative count hides the count text, while zero or more shows it; the text is
            // formatted either way.
            if(categoryCount < 0)
            {
                if(countText.gameObject.activeSelf)
                    countText.gameObject.SetActive(false);
            }
            else if(!countText.gameObject.activeSelf)
                countText.gameObject.SetActive(true);
            
            countText.SetTextByIDFormat(countText.startResourceId, categoryCount);
        }
    }
    
    #endregion

    #region Prefab Setup
    
    [SerializeField] protected GenericFilterGroup<T> parentSelector;
    /// <summary>
    /// FormerlySerializedAs lets data saved under the name "category" load into this field.
    /// </summary>
    [FormerlySerializedAs("category")] [SerializeField] private T reportedData;
    [SerializeField] private LocText countText;
    [SerializeField] private LocText labelText;
    [SerializeField] private string categoryName = "";
    [SerializeField] private string filterName = "";
    private ImprovedToggle myToggle;

    #endregion
}

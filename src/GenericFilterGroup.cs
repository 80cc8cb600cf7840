/*
 * Manages a row of filter tabs that each report a value of type T, and broadcasts the selected
 * value to registered callbacks. Static tabs are the GenericFilterTab<T> children found at Awake
 * under tabParent, or under this object; dynamic tabs are spawned from tabPrefab by AddTabs. A tab
 * that turns on calls BroadcastReportedSelectionData, which updates CurrentVal and invokes
 * OnCategoryChanged. Start picks a default tab and broadcasts its value, so listeners added before
 * Start receive the initial selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class GenericFilterGroup<T> : MonoBehaviour
{
        #region Settings //accessors and such

    /// <summary>
    /// Sets up the static tabs lazily, then falls back to the first of all tabs when none is
    /// assigned; it returns null with an error when there are no tabs or the assigned tab has
    /// another T.
    /// </summary>
    protected GenericFilterTab<T> DefaultTab
    {
        get
        {
            if (staticTabs == null)
                SetupStaticTabs();

            if (!defaultTab)
                defaultTab = AllTabs.FirstOrDefault();

            if(!defaultTab)
            {
                Debug.LogError("No defaultTab was assigned in the inspector, and no tabs were added via AddTabs to use tab[0] as a fallback default.");
                return null;
            }
            
            if (defaultTab is GenericFilterTab<T> genericResult)
                return genericResult;

            Debug.LogError($"Incorrect tab type set to default!\n" +
                           $"A filter tab of type {defaultTab.GetType()} (reporting data of type {defaultTab.GetReportedType()}) " +
                           $"has been assigned as the default tab to a {nameof(GenericFilterGroup<T>)} expecting tabs derived from");
            return null;
        }
    }
    
    public GenericFilterTab<T> CurrentSelectedTab => GetTabForValue(CurrentVal);
    
    public T CurrentVal { get; private set; }

    [SerializeField] private bool AllowSameSelection;
    [SerializeField] private GenericFilterTabBase defaultTab;
    [SerializeField] private Transform tabParent;
    [SerializeField] private GenericFilterTabBase tabPrefab;
    private Action<T> OnCategoryChanged;
    private bool hasBroadcast;
    protected GenericFilterTab<T>[] staticTabs;

    public void OverwriteDefaultTab(GenericFilterTab<T> newDefaultTab)
    {
        defaultTab = newDefaultTab;
    }
    
    public void OverwriteDefaultTab(int tabIndex)
    {
        AllTabs.ElementAtOrDefault(tabIndex);
        
        if(AllTabs.ElementAtOrDefault(tabIndex) is GenericFilterTab<T> newDefaultTab)
            defaultTab = newDefaultTab;
        else
            Debug.LogError($"Can't assign default tab by index: provided index of {tabIndex} is out of bounds for {nameof(AllTabs)}.");
    }

    public void ResetToDefault(bool invokeCallback)
    {
        // CurrentVal is set first because CurrentSelectedTab looks up its tab from it; the flag
        // chooses between a state change that reinvokes the toggle's callback and a silent one.
        CurrentVal = DefaultTab.ReportedData;
   
        if(invokeCallback)
            CurrentSelectedTab.Toggle.SetState_Reinvoke(true);
        else
            CurrentSelectedTab.Toggle.SetState_Silent(true);

        CustomResetToDefault(CurrentSelectedTab, invokeCallback);
    }

    public GenericFilterTab<T> GetTabForValue(T val)
    {
        // Only finds the tabs; unlike SetupStaticTabs, it does not link them to this group.
        if (staticTabs == null)
            FindAndAssignStaticTabs();
        
        return FindTabWithValue(val);
    }   

    
    protected abstract GenericFilterTab<T> FindTabWithValue(T val);
    
    protected virtual void CustomResetToDefault(GenericFilterTab<T> defaultTab, bool invokeCallback) {}
    #endregion
    
    #region API //broadcaster and array setup/retrieval functions
    public void SetupStaticTabs()
    {
        // Finding runs once, but linking runs on every call and sets each static tab's parent
        // group to this one.
        FindAndAssignStaticTabs();
        LinkThisGroupToStaticTabs();
    }

    public IEnumerable<GenericFilterTab<T>> AllTabs
    {
        get
        {
            // Static tabs come first, then dynamic tabs in the order AddTabs created them; the
            // sequence is rebuilt on each enumeration.
            if(staticTabs != null) 
                foreach (var staticTab in staticTabs)
                    yield return staticTab;
            
            foreach (var dynamicTab in dynamicTabs)   
                yield return dynamicTab;
        }
    }

    public virtual void BroadcastReportedSelectionData(T selectedOption)
    {
        // Reselecting the current value is ignored unless AllowSameSelection is set; the first
        // broadcast always goes out, so listeners get the initial category at startup.
        if(hasBroadcast && CurrentVal.Equals(selectedOption) && !AllowSameSelection) 
            return;
        
        hasBroadcast = true;
        CurrentVal = selectedOption;
        OnCategoryChanged?.Invoke(selectedOption);
    }

    private void LinkThisGroupToStaticTabs()
    {
        foreach (var tab in staticTabs)
            tab.ConfigurePreExistingTab(this);
    }
    
    private void FindAndAssignStaticTabs()
    {
        if(staticTabs != null)
            return;

        // Includes inactive children, so hidden tabs are still found.
        var searchParent = tabParent? tabParent : transform;

        staticTabs = searchParent.GetComponentsInChildren<GenericFilterTab<T>>(true);
    }

    protected virtual void Awake()
    {
        SetupStaticTabs();
    }

    private void Start()
    {
        // With nothing assigned in the inspector, the first tab becomes the default; Awake has
        // already found the static tabs.
        if(!defaultTab)
            OverwriteDefaultTab(AllTabs.FirstOrDefault());
        
        BroadcastReportedSelectionData(DefaultTab.ReportedData);
    }

    #endregion
    
    #region DynamicTabs
    
    public void AddCategoryChangedCallback(Action<T> onCategoryChanged) => OnCategoryChanged += onCategoryChanged;
    public void RemoveCategoryChangedCallback(Action<T> onCategoryChanged) => OnCategoryChanged -= onCategoryChanged;
    
    public void AddTabs(IEnumerable<(string categoryLocID,T reportedData)> tabInitializers)
    {
        if(staticTabs == null)
            SetupStaticTabs();
        
        var targetParent = tabParent? tabParent : transform;
        
        try
        {
            foreach (var tabInfo in tabInitializers)
            {
                // The cast throws InvalidCastException when tabPrefab is not a
                // GenericFilterTab<T>; the catch logs it and stops adding, but the tabs created so
                // far are kept and laid out.
                var tab = (GenericFilterTab<T>) Instantiate(tabPrefab, targetParent);
                // Spawned tabs get an empty filter name and hide their count label through
                // SetLabels(-1).
                tab.ConfigureSpawnedTab(this, tabInfo.categoryLocID, "", tabInfo.reportedData);
            
                dynamicTabs.Add(tab);
            }
        }
        catch (InvalidCastException badPrefabType)
        {
            Debug.LogException(badPrefabType);
        }

        UpdateLayoutOfAllTabs();
    }

    public void DestroySpawnedTabs()
    {
        // Only dynamic tabs are destroyed and static tabs stay; the layout is not recomputed here.
        foreach (var dynamicTab in dynamicTabs)
            Destroy(dynamicTab.gameObject);
        
        dynamicTabs.Clear();
    }

    private void UpdateLayoutOfAllTabs()
    {
        // Every tab gets an equal share of the width: with 4 tabs each spans 0.25, with left edges
        // at 0, 0.25, 0.5 and 0.75.
        var percentageWidth = 1f/AllTabs.Count();
        var positionPct = 0f;
        
        foreach (var tab in AllTabs)
        {
            tab.SetTabPercentageSpan(positionPct, percentageWidth);
            positionPct += percentageWidth;
        }
    }
    #endregion
    
    #region Subclass Functions
    protected void SetCountsForCategories(int[] categoryCounts)
    {
        if(staticTabs == null)
            FindAndAssignStaticTabs();
        
        foreach (var statusConditionTypeFilter in staticTabs)
            statusConditionTypeFilter.SetLabels(categoryCounts[Convert.ToInt32(statusConditionTypeFilter.ReportedData)]);
    }
    
    #endregion
    
    protected List<GenericFilterTab<T>> dynamicTabs = new List<GenericFilterTab<T>>();
}

using UnityEngine;

/// <summary>
/// Setting group for specifying sort method
/// </summary>
public class SortingMethodSettingGroup : SortingSettingGroup
{
    /// <summary>
    /// Ref. to the direction setting group, as it has intrin. links w/ description of this group
    /// </summary>
    [SerializeField]
    private SortingDirectionSettingGroup directionGroup;
    
    /// <summary>
    /// Currently selected sort method
    /// </summary>
    private SortingMethodSettingToggle currentSortMethod;

    /// <summary>
    /// Gets the current sorting method toggle.
    /// </summary>
    public SortingMethodSettingToggle CurrentSortMethod
    {
        get
        {
            if (currentSortMethod == null)
            {
                // Falls back to the default toggle until a selection is made; this is needed
                // because Awake reads it before any toggle event.
                currentSortMethod = defaultSelection.GetComponent<SortingMethodSettingToggle>();
            }

            return currentSortMethod;
        }
    }

    /// <summary>
    /// Updates the direction group labels and the sorting label
    /// </summary>
    public void UpdateLabels()
    {
        // This runs first at setup !!

        directionGroup.SetLabelsForSortOrder(CurrentSortMethod.MinSortName, CurrentSortMethod.MaxSortName);

        if (sortingLabel)
        {
            sortingLabel.UpdateLabel();
        }
    }

    [SerializeField]
    private CollectionSortingLabel sortingLabel;

    public void Awake()
    {
        UpdateLabels();
    }

    /// <summary>
    /// Update labels
    /// </summary>
    /// <param name="enabledToggle"></param>
    protected override void OnSettingToggleEnabled(ImprovedToggle enabledToggle)
    {
        // Cached before UpdateLabels so that the labels reflect the toggle that was just enabled.
        currentSortMethod = enabledToggle.GetComponent<SortingMethodSettingToggle>();
        UpdateLabels();
        base.OnSettingToggleEnabled(enabledToggle);
    }
    
    /// <summary>
    /// Convenience method for method name
    /// </summary>
    public string GetCurrentSortingMethodName()
    {
        return CurrentSortMethod.GetSortingMethodName();
    }
}

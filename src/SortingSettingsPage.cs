using UnityEngine;

/// <summary>
/// Page for sorting card views
/// </summary>
public class SortingSettingsPage : CardViewSettingsPage
{
    /// <summary>
    /// Setting group for sorting direction
    /// </summary>
    public SortingDirectionSettingGroup sortDirection;

    /// <summary>
    /// Setting group for enabling card stacking
    /// </summary>
    public SortingSettingGroup cardStacking;

    /// <summary>
    /// SortingSettingsPage overrides the default show/hide behavior for reset buttons and therefore
    /// should always hide the reset button.
    /// </summary>
    protected override bool ShowResetButton => false;

    /// <summary>
    /// Performs extra setup and registration for callbacks on category change
    /// </summary>
    public override void Setup()
    {
        // Unlike the filter page, this adds the callback without removing it first, so each Setup
        // call adds one more registration.
        cardCategorySelector.AddCategoryChangedCallback(OnCategoryChanged);
    }

    /// <summary>
    /// Sets labels to defaults
    /// </summary>
    public void SetToDefaults()
    {
        foreach(CardViewSettingsGroup group in SettingsGroups)
        {
            group.SetToDefault();
        }
    }

    /// <summary>
    /// Convenience to get sorting group method appropriate for this category, used for setting direction + filtering animations
    /// </summary>
    /// <returns></returns>
    public SortingMethodSettingGroup GetApplicableSortingMethodGroup()
    {
        foreach (CardViewSettingsGroup group in GetAppropriateGroups())
        {
            if (group is SortingMethodSettingGroup methodGroup)
            {
                return methodGroup;
            }
        }

        return null;
    }

    /// <summary>
    /// Updates labels for filter wheel on category change callback
    /// </summary>
    /// <param name="newCategory"></param>
    private void OnCategoryChanged(CardCategory newCategory)
    {
        // Assumes the current category has a SortingMethodSettingGroup; if
        // GetApplicableSortingMethodGroup returns null, this throws.
        SortingMethodSettingToggle methodToggle = GetApplicableSortingMethodGroup().CurrentSortMethod;
        sortDirection.SetLabelsForSortOrder(methodToggle.MinSortName, methodToggle.MaxSortName);
    }
}

using UnityEngine;

/// <summary>
/// A setting group for sorting in ascending or descending order
/// </summary>
public class SortingDirectionSettingGroup : SortingSettingGroup
{
    /// <summary>
    /// The toggle setting that filters lowest - highest
    /// </summary>
    [SerializeField]
    private SortingDirectionSettingToggle minToMax;

    /// <summary>
    /// The togle setting to filter highest - lowest
    /// </summary>
    [SerializeField]
    private SortingDirectionSettingToggle maxToMin;

    /// <summary>
    /// Current selection in direction
    /// </summary>
    private SortingDirectionSettingToggle currentSelection;

    [SerializeField]
    private CollectionSortingLabel sortingLabel;
    
    /// <summary>
    /// Sets the direction label for this setting group
    /// </summary>
    /// <param name="minLabel"></param>
    /// <param name="maxLabel"></param>
    public void SetLabelsForSortOrder(string minLabel, string maxLabel)
    {
        // The two toggles get the same labels in opposite order, which is how each one reads as
        // the reverse of the other.
        minToMax.SetDirectionText(minLabel, maxLabel);
        maxToMin.SetDirectionText(maxLabel, minLabel);
    }

    /// <summary>
    /// Toggle currently turned <i>OFF</i>
    /// </summary>
    public void ToggleSelection()
    {
        foreach (ImprovedToggle toggle in ToggleElements)
        {
            // Turns on the first toggle that is off. With two exclusive toggles this flips the
            // direction; OnSettingToggleEnabled then turns the other one off.
            if(!toggle.MyToggle.isOn)
            {
                Debug.Log(toggle.name + " isn't on. Turning it on now.");
                toggle.MyToggle.isOn = true;
                break;
            }
        }
    }

    /// <summary>
    /// Gets the description of this current sort selection
    /// </summary>
    /// <param name="leftLocID"></param>
    /// <param name="rightLocID"></param>
    public void GetCurrentSortDirectionString(out string leftLocID, out string rightLocID)
    {
        // Safety for start of game select
        if(currentSelection == null)
        {
            // Before the user picks anything, the default toggle stands in as the selection.
            currentSelection = defaultSelection.GetComponent<SortingDirectionSettingToggle>();
        }

        currentSelection.GetDirectionText(out leftLocID, out rightLocID);
    }

    /// <summary>
    /// Update setting sort 
    /// </summary>
    /// <param name="enabledToggle"></param>
    protected override void OnSettingToggleEnabled(ImprovedToggle enabledToggle)
    {
        foreach(ImprovedToggle toggle in ToggleElements)
        {
            if(toggle != enabledToggle)
            {
                // Direct isOn writes raise each toggle's events, and that is what keeps only one
                // direction on.
                toggle.MyToggle.isOn = false;
            }
        }

        currentSelection = enabledToggle.GetComponent<SortingDirectionSettingToggle>();

        if(sortingLabel)
        {
            sortingLabel.UpdateLabel();
        }

        base.OnSettingToggleEnabled(enabledToggle);
    }

    /// <summary>
    /// Convenience method for getting if the sorting direction is reversed
    /// </summary>
    /// <returns></returns>
    public bool IsSortingDirectionReversed()
    {
        // Only the max-to-min toggle is checked, so "reversed" means max-to-min is on.
        return maxToMin.IsOn;
    }
}

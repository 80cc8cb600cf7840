using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Setting group for sorting
/// </summary>
public class SortingSettingGroup : CardViewSettingsGroup
{
    /// <summary>
    /// Toggle to use for specifying leftmost (anchor point) toggle to initialize highlighting, as non-static sorting will mean that it can't be forced via
    /// editor
    /// </summary>
    [SerializeField]
    protected Toggle defaultSelection;


    /// <summary>
    /// Sets the group to its default selection on start
    /// </summary>
    private void Start()
    {
        // Setting isOn on the default toggle raises its events, which in turn turns the other
        // toggles off.
        SetToDefault();
    }

    /// <summary>
    /// Returns whether or not the 'toggle' (either on or off) is set to default
    /// </summary>
    /// <returns>Returns whether or not the 'toggle' (either on or off) is set to default</returns>
    public override bool IsDefault()
    {
        // The group counts as default when the default toggle is on, whatever the other toggles
        // are doing.
        return defaultSelection.isOn;
    }

    /// <summary>
    /// Forces toggle to default specification
    /// </summary>
    public override void SetToDefault()
    {
        // Turn default to on
        // Ensures only one can be on at any given time
        defaultSelection.isOn = true;
    }

    /// <summary>
    /// On filter status change
    /// </summary>
    /// <param name="activatedSettingToggle"></param>
    /// <param name="silent"></param>
    protected override void OnFilterStatusChanged(ImprovedToggle activatedSettingToggle, bool silent)
    {
        // Only one val should be enabled at any given time - so upon change, just turn off all other elements
        if(activatedSettingToggle.MyToggle.isOn)
        {
            // Only the toggle being switched on runs the exclusivity logic; toggles switched off
            // just fall through to the base handler.
            OnSettingToggleEnabled(activatedSettingToggle);
        }

        base.OnFilterStatusChanged(activatedSettingToggle, silent);
    }


    /// <summary>
    /// Override for inheriting sorting methods to specify how these should filter out eachother
    /// </summary>
    /// <param name="enabledToggle"></param>
    protected virtual void OnSettingToggleEnabled(ImprovedToggle enabledToggle)
    {
        if(MonoSingleton<PopulateCollectionDrawer>.instance)
        {
            // Guarded because the drawer singleton can be missing when this runs, for example
            // during startup.
            MonoSingleton<PopulateCollectionDrawer>.instance.OnSortingChanged();
        }
    }
}

using System.Linq;
using LANNOLIX;
using UnityEngine;

/// <summary>
/// Filter setting group for toggling visibility for specific card types
/// </summary>
public class FilterSettingGroup : CardViewSettingsGroup
{
    /// <summary>
    /// A toggle for automatically turning on all filters
    /// </summary>
    [SerializeField]
    private ImprovedToggle selectAllToggle;

    /// <summary>
    /// Returns whether every filter option in this group is in its default state
    /// </summary>
    /// <returns>True if all options are at their default state, false otherwise.</returns>
    public override bool IsDefault()
    {
        // A toggle counts only when it carries a CardFilterOptionDataHolder with a non-null
        // option; toggles without one never make the group non-default, so an empty group reports
        // default.
        foreach (ImprovedToggle toggle in ToggleElements)
        {
            // The second truth check on optionHolder goes through Unity's overloaded bool, which
            // also rejects a component that has been destroyed but is still referenced.
            if (toggle && toggle.GetComponent<CardFilterOptionDataHolder>() is CardFilterOptionDataHolder optionHolder && optionHolder)
            {
                CardFiltersData.CardFilterOption option = optionHolder.GetCardFilterOption();
                if (option != null && option.GetOptionState() != option.GetDefaultOptionState())
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Updates filters idn group to be off
    /// </summary>
    public override void SetToDefault()
    {
        foreach (ImprovedToggle toggle in ToggleElements)
        {
            // Setting isOn directly is not silent, so each toggle's change listeners run once per
            // element here.
            toggle.MyToggle.isOn = false;
        }
    }

    /// <summary>
    /// On filter setting toggle
    /// </summary>
    /// <param name="updatedToggle"></param>
    /// <param name="silent"></param>
    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // Check & update the all toggle here
        if (!silent && selectAllToggle && selectAllToggle.isActiveAndEnabled)
        {
            // Need to process the all toggle
            if (selectAllToggle.IsOn)
            {
                // any filter but all off?
                if (ToggleElements.Any(e => !e.IsOn))
                {
                    // Silent so that unticking the select-all toggle does not feed back into this
                    // handler and turn every other filter off.
                    selectAllToggle.SetState_Silent(false);
                }
            }
            else
            {
                // All other toggles on?
                if (ToggleElements.All(e => e.IsOn))
                {
                    // Silent for the same reason: turning select-all on here must not re-run the
                    // select-all logic.
                    selectAllToggle.SetState_Silent(true);
                }
            }
        }

        // Call base implementation to process common behaviors
        base.OnFilterStatusChanged(updatedToggle, silent);
    }

    /// <summary>
    /// Sets filters to their respective defaults
    /// </summary>
    public void SetDefaultsForCardFilterOptions()
    {
        foreach (ImprovedToggle toggle in ToggleElements)
        {
            CardFilterOptionDataHolder optionHolder = toggle.GetComponent<CardFilterOptionDataHolder>();
            if (optionHolder)
            {
                // The model option and the toggle are both set so that the view and the filter
                // data agree without raising change events.
                bool defaultState = optionHolder.GetCardFilterOption().GetDefaultOptionState();
                toggle.SetState_Silent(defaultState);
                optionHolder.GetCardFilterOption().SetOptionState(defaultState);
            }
        }
    }

    /// <summary>
    /// Updates filters to match respective states
    /// </summary>
    public void SetStatesForCardFilterOptions()
    {
        foreach (ImprovedToggle toggle in ToggleElements)
        {
            CardFilterOptionDataHolder optionHolder = toggle.GetComponent<CardFilterOptionDataHolder>();
            if (optionHolder)
            {
                // Only the toggle is updated; the option state is taken as the source of truth and
                // left untouched.
                toggle.SetState_Silent(optionHolder.GetCardFilterOption().GetOptionState());
            }
        }
    }

    /// <summary>
    /// Turns all card filters in this toggle group on/off
    /// </summary>
    /// <param name="on"></param>
    public void ToggleAllCardFilters(bool on)
    {
        foreach (ImprovedToggle toggle in ToggleElements)
        {
            CardFilterOptionDataHolder optionHolder = toggle.GetComponent<CardFilterOptionDataHolder>();
            if (optionHolder)
            {
                // The option is written before the toggle so that anything reading the option
                // during the toggle update already sees the new value.
                optionHolder.GetCardFilterOption().SetOptionState(on);
                toggle.SetState_Silent(on);
            }
        }
    }
}

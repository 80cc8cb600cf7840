using UnityEngine;

/// <summary>
/// The 'Show cards' group in filters, which is a toggle group where only one option should be selected at any given time.
/// </summary>
public class ShowCardsFilterSettingGroup : FilterSettingGroup
{
    /// <summary>
    /// Exclusivity between these three options is not enforced in this class; the override only
    /// defers to the base handler.
    /// </summary>
    public ImprovedToggle allToggle;
    public ImprovedToggle ownedOnlyToggle;
    public ImprovedToggle unownedOnlyToggle;

    /// <summary>
    ///  Updates our model to match the toggle's new state and informs our publishers of the change
    /// </summary>
    /// <param name="updatedToggle"></param>
    /// <param name="silent"></param>
    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        base.OnFilterStatusChanged(updatedToggle, silent);        
    }
}

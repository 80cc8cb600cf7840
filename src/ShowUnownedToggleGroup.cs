/// <summary>
/// Filter setting group for toggling visibility for unowned cards
/// </summary>
public class ShowUnownedToggleGroup : FilterSettingGroup
{

    /// <summary>
    /// Callback for a filter status change.
    /// </summary>
    /// <param name="updatedToggle">The toggle that was updated.</param>
    /// <param name="silent">Should this update be silent?</param>
    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // Call the base method, which will publish data updated
        base.OnFilterStatusChanged(updatedToggle, silent);
    }
}

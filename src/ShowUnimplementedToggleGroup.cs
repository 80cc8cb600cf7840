/// <summary>
/// Filter setting group for toggling visibility for unimplemented cards
/// </summary>
public class ShowUnimplementedToggleGroup : FilterSettingGroup
{
    /// <summary>
    /// Callback for a filter status change.
    /// </summary>
    /// <param name="updatedToggle">The toggle that was updated.</param>
    /// <param name="silent">Should this update be silent?</param>
    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // Show unimplemented
        MonoSingleton<PopulateCollectionDrawer>.instance.SetShowUnimplemented(updatedToggle.IsOn);

        // Call the base method, which will publish data updated
        base.OnFilterStatusChanged(updatedToggle, silent);
    }
}

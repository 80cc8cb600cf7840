namespace LANNOLIX.AssetBundleSystem
{
    /// <summary>Debug screen listing the asset bundles; holds the bundle picked in it for the content viewer.</summary>
    public class AssetBundleValidatorScreen : DebugLayoverScreen
    {
        public override string HeaderTitle => "Asset Bundle Explorer";

        public AssetBundleObject SelectedBundle { get; set; }
    }
}

/*
 * Builds the manifest bundle URL for legacy asset bundles by joining the content path from game
 * settings, a dated folder and a manifest name. GetManifestName returns that name so the asset
 * inside the bundle can be loaded. The parts are joined directly, so the content path and the
 * folder must end with a slash.
 */
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.GameSettingsPackage;

namespace _Rainier.Scripts.Localization
{
    public class LegacyLocalizationManifestUrlProvider : IManifestUrlProvider
    {
        private readonly IValueProvider valueProvider;
        private readonly IKeyProvider keyProvider;
        private readonly string datedDirectory;
        private readonly string manifestName;

        public LegacyLocalizationManifestUrlProvider(IValueProvider valueProvider, IKeyProvider keyProvider, 
            /*Normally, the Legacy Assets folder has a dated folder that stores the manifest and asset bundles*/
        string datedDirectory = "10101_0000/", 
        string manifestName = "manifest_en_10101_0000")
        {
            this.valueProvider = valueProvider;
            this.keyProvider = keyProvider;
            this.datedDirectory = datedDirectory;
            this.manifestName = manifestName;
        }
        
        public string GetManifestUrl()
        {
            // For content path C and the defaults, the result is C +
            // "10101_0000/manifest_en_10101_0000".
            return valueProvider.GetValue(keyProvider.GetContentPath()) + datedDirectory + manifestName;
        }

        public string GetManifestName()
        {
            return manifestName;
        }
    }
}

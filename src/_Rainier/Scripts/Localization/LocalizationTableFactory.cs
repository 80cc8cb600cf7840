/*
 * Chooses how a language's string table is loaded. CreateLocalizationTable returns a gzip provider
 * when the load method is "gzip" and both a config loader and a byte data provider were supplied.
 * Any other method, including null, or any missing dependency, produces an asset bundle provider
 * with the "localization_" prefix.
 */
using SharedLogicUtils.Config;
using LANNOLIX.Localization;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.GameSettingsPackage;
using UnityEngine;

namespace _Rainier.Scripts.Localization
{
    public class LocalizationTableFactory
    {
        private readonly IValueProvider valueProvider;
        private readonly IKeyProvider keyProvider;
        private readonly IConfigLoader configLoader;
        private readonly IDataProvider<byte[]> dataPathProvider;
        private readonly ILogger logger;

        public LocalizationTableFactory(IValueProvider valueProvider, IKeyProvider keyProvider,
            IConfigLoader configLoader, IDataProvider<byte[]> dataPathProvider, ILogger logger)
        {
            this.valueProvider = valueProvider;
            this.keyProvider = keyProvider;
            this.configLoader = configLoader;
            this.dataPathProvider = dataPathProvider;
            this.logger = logger;
        }
        
        public ILocalizationTable CreateLocalizationTable(string loadMethod, string languageTag)
        {
            ILocalizationTable localizationTable;
            switch (loadMethod)
            {
                case "gzip" when configLoader != null && dataPathProvider != null:
                    // Only the gzip path renames "esla" (in any letter case) to "es_la", which
                    // makes the file "<dir>/es_la.gzip". The asset bundle path keeps the tag
                    // exactly as passed.
                    if (languageTag.Equals("esla", System.StringComparison.OrdinalIgnoreCase)) languageTag = "es_la";
                    localizationTable = new GZipLocalizationTableProvider(
                        languageTag, configLoader, dataPathProvider, logger);
                    break;
                default:
                    localizationTable = new AssetBundleLocalizationTableProvider(
                        valueProvider, keyProvider,
                        "localization_", languageTag);
                    break;
            }

            return localizationTable;
        }
    }
}

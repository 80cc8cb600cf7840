/*
 * Loads one language's string table from Unity asset bundles stored under a fixed dated folder of
 * the game-settings content path. GetLocalizationsAsync is the entry point and caches its result:
 * it loads on the first call, and again on any call that finds the cached table null or empty.
 * Loading first fetches the manifest bundle to find the hash recorded for the asset named prefix
 * plus language tag. It then downloads that bundle with the hash and reads it through
 * RemoteLocalizationTable, unloading each bundle once its data has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.GameSettingsPackage;
using LANNOLIX.Localization;
using UnityEngine;

namespace _Rainier.Scripts.Localization
{
    public class AssetBundleLocalizationTableProvider : ILocalizationTable
    {
        private readonly string localizationNamePrefix;
        private readonly IValueProvider valueProvider;
        private readonly IKeyProvider keyProvider;
        private readonly string languageTag;
        
        /// <summary>
        /// Starts empty so that the first call loads. If a load returns an empty table, the table
        /// stays empty and the next call tries again.
        /// </summary>
        private Dictionary<string, string> localizationTable = new Dictionary<string, string>();

        public AssetBundleLocalizationTableProvider(IValueProvider valueProvider, IKeyProvider keyProvider, string localizationNamePrefix = "localization_",
            string languageTag = "en")
        {
            this.localizationNamePrefix = localizationNamePrefix;
            this.valueProvider = valueProvider;
            this.keyProvider = keyProvider;
            this.languageTag = languageTag;
        }

        private string GetAssetName()
        {
            // With the defaults this gives "localization_en". The name must match both the
            // manifest entry's assetName and the bundle file name.
            return localizationNamePrefix + languageTag;
        }

        /// <summary>
        /// Loads the localization tables async
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<Dictionary<string, string>> LoadTablesAsync(CancellationToken cancellationToken)
        {
            // load the manifest
            var contentPathUrl = valueProvider.GetValue(keyProvider.GetContentPath());
            // The manifest name embeds the language tag; for example, tag "fr" gives
            // "manifest_fr_10101_0000". The dated folder must be the same one
            // GetLocalizationTableAsync uses to build the bundle URL.
            IManifestUrlProvider manifestUrlProvider = new LegacyLocalizationManifestUrlProvider(valueProvider, keyProvider,
                "10101_0000/", "manifest_" + languageTag + "_10101_0000");
            var manifestEntries = await GetAssetManifestAsync(manifestUrlProvider);
            
            // get the localization bundle
            var localizationAssetName = GetAssetName();
            // If the manifest did not load or has no entry with this name, the lookup yields null
            // and that null is what gets hashed.
            var localizationAssetBundleHash = GetLocalizationTableHash(manifestEntries, localizationAssetName);
            var localizationTable = await GetLocalizationTableAsync(contentPathUrl, localizationAssetName, 
                localizationAssetBundleHash, cancellationToken);

            return localizationTable;
        }

        private async Task<IEnumerable<AssetManifest.ManifestEntry>> GetAssetManifestAsync(IManifestUrlProvider manifestUrlProvider)
        {
            var assetManifestUrlProvider = new UnityWebAssetBundleProvider(manifestUrlProvider.GetManifestUrl());
            var manifestDataAsset = new WrappedAssetBundle<AssetManifest>(assetManifestUrlProvider,
                manifestUrlProvider.GetManifestName());
            var manifestList = new List<AssetManifest.ManifestEntry>();
            // A UnityException during loading is swallowed and an empty list is returned, so the
            // caller goes on to the bundle download with no manifest entries.
            try
            {
                var manifestRequestTask = manifestDataAsset.LoadAsync();
                var manifest = await manifestRequestTask;
                if (manifest != null)
                {
                    manifestList.AddRange(manifest.assetList);
                    // Unload runs only when a manifest was loaded, and only after its entries have
                    // been copied into manifestList.
                    manifestDataAsset.Unload();
                }
            }
            catch (UnityException)
            {
            }

            return manifestList;
        }

        private Hash128 GetLocalizationTableHash(IEnumerable<AssetManifest.ManifestEntry> manifestEntries,
            string assetName)
        {
            // If several entries share the name, FirstOrDefault uses the first one.
            return Hash128.Compute(manifestEntries.FirstOrDefault(x => x.assetName == assetName)?.hash);
        }

        private async Task<Dictionary<string, string>> GetLocalizationTableAsync(string contentPathUrl, string localizationAssetName,
            Hash128 localizationTableHash, CancellationToken cancellationToken)
        {
            // The URL is content path + dated folder + asset name, and the manifest hash is passed
            // along with it.
            IDataProvider<AssetBundle> localizationAssetBundleProvider = new UnityWebAssetBundleProvider(
                contentPathUrl + "10101_0000/" + localizationAssetName, localizationTableHash);
            var localizationDataAsset = new WrappedAssetBundle<LocalizationData>(
                localizationAssetBundleProvider, localizationAssetName);

            IRemoteLocalizationTable localizationManager = new RemoteLocalizationTable(localizationDataAsset);

            var localizationTable = await localizationManager.GetLocalizationsAsync(cancellationToken);

            // The bundle is released only after the awaited read has produced the dictionary.
            localizationDataAsset.Unload();

            return localizationTable;
        }

        /// <summary>
        /// export the legacy format of assetbundles
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Dictionary<string, string>> GetLocalizationsAsync(CancellationToken cancellationToken)
        {
            // load the localizations if it's not already loaded
            if (localizationTable == null || localizationTable.Count == 0)
            {
                var localizations = await LoadTablesAsync(cancellationToken);
                // A null result keeps the existing table, so callers never receive null from this
                // method.
                if (localizations != null)
                {
                    localizationTable = localizations;
                }
            }
            
            return localizationTable;
        }
    }
}

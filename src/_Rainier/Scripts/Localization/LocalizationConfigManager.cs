/*
 * A startup manager that gives the shared LocalizationManager a primary and a fallback string
 * table. Initialize runs the async load as a coroutine step. LoadLocalizationIntoManager downloads
 * the game-settings JSON and reads from it the content path and an optional load method. It then
 * asks LocalizationTableFactory for two tables: one for the settings' language tag and one for the
 * substitution tag of "asset_manifest". It loads them in that order, hands both to the manager,
 * and then tells the manager not to load on its own.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RainierTypes;
using _Rainier.Scripts.Managers.StaticEndpoint;
using _Rainier.Scripts.Network;
using SharedLogicUtils.Config;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.GameSettingsPackage;
using LANNOLIX.Localization;
using UnityEngine;
using Application = UnityEngine.Application;

namespace _Rainier.Scripts.Localization
{
    /// <summary>
    /// Manages Localization Tables
    /// <para>
    /// This currently uses the new LocalizationManager.SetLocalizationTable().
    /// </para>
    /// </summary>
    public class LocalizationConfigManager : ManagerSingleton<LocalizationConfigManager>
    {
        // See the LocalizationSettings prefab.
        [SerializeField]
        private LocalizationSettings localizationSettings;

        /// <summary>
        /// Initialize reads ConfigManager's loader and NetworkManager's roles, and
        /// LocalizationBootstrapper is listed alongside them as a dependency.
        /// </summary>
        public override List<System.Type> Dependencies => new List<System.Type>
        {
            typeof(ConfigManager),
            typeof(LocalizationBootstrapper),
            typeof(NetworkManager)
        };

        protected override System.Collections.IEnumerator Initialize()
        {
            var wasCanceled = new CancellationTokenSource();
            var loadTask = LoadLocalizationIntoManager(
                LocalizationManager.Instance,
                GameSettingsEndpointSettings.instance,
                wasCanceled.Token, 
                ManagerSingleton<ConfigManager>.instance.GetConfigLoader(
                    "localization-bundle-manifest_0.0"),
                NetworkManager.GetRoles(),
                UnityEngine.Debug.unityLogger);

            yield return LannoLixUtils.AsIEnumerator(loadTask);

            if (loadTask.IsFaulted)
            {
                // Reading Exception marks the fault as observed, so it is not reported later as an
                // unobserved task exception. The error is otherwise dropped and Initialize still
                // completes.
                _ = loadTask.Exception;
            }
        }

        private async Task LoadLocalizationIntoManager(LocalizationManager localizationManager,
            GameSettingsEndpointSettings gameSettingsEndpointSettings,
            CancellationToken cancellationToken, IConfigLoader configLoader, HashSet<string> roles, UnityEngine.ILogger logger)
        {
            // Passes null when no platform override is set; otherwise the override's enum member
            // name is used.
            string platform = gameSettingsEndpointSettings.platformOverride == GameSettingsEndpointSettings.PlatformOverride.NONE
                ? null
                : gameSettingsEndpointSettings.platformOverride.ToString();

            var httpClient = new HttpClient();

            var keyProviderFactory = new GameSettingsKeyFactory();
            // This key provider supplies the keys used below to read the content path and the load
            // method from the settings JSON.
            var contentPathProvider = keyProviderFactory.CreateKeyProvider(Application.platform, "_contentpath", platform);
            
            // get the data provider and header provider for the endpoint config
            var textDataProvider =
                TextDataProviderFactory.Create(gameSettingsEndpointSettings.GetConfigPath(),
                    HttpHeaderProviderFactory.GetProvider(roles), httpClient);
            
            // download the game settings data
            var tokenSource = new CancellationTokenSource();
            // Uses a separate token, so cancelling the token passed in does not stop this settings
            // download.
            var gameSettingsJson = await textDataProvider.GetData(tokenSource.Token);
            var valueProvider = new JsonValueProvider(gameSettingsJson);
            
            // check to see if there is a load localization method
            valueProvider.TryGetValue(contentPathProvider.GetLocalizationLoadMethod(), out string loadMethod);
            
            // get the localization data provider
            var dataPathProvider = ByteDataPathProviderFactory.Create(
                valueProvider.GetValue(contentPathProvider.GetContentPath()), HttpHeaderProviderFactory.GetProvider(roles), httpClient);
            
            // A load method key that is missing from the settings leaves loadMethod null, which
            // makes the factory choose asset bundles.
            var factory = new LocalizationTableFactory(valueProvider, contentPathProvider, configLoader, dataPathProvider, logger);

            var localizationTable = factory.CreateLocalizationTable(loadMethod, localizationSettings.GetLanguageTag());
            var localizationsDictionary = await 
                localizationTable.GetLocalizationsAsync(cancellationToken);
            localizationManager.SetLocalizationTable(localizationsDictionary);

            // This call is setting the FallBackLocalization table. When a localization does not exist,
            // then the key is looked up in this table.
            var fallBackLocalizationTable = factory.CreateLocalizationTable(loadMethod, 
                localizationSettings.GetSubstitutionLanguageTag("asset_manifest"));
            // The fallback table is loaded only after the primary has been set. If either load
            // throws, loadLocalizationInternally is never cleared.
            var fallBackLocalizationsDictionary = await 
                fallBackLocalizationTable.GetLocalizationsAsync(cancellationToken);
            localizationManager.SetFallbackLocalizationTable(fallBackLocalizationsDictionary);
            
            // prevent the localization manager from loading the data again
            localizationManager.loadLocalizationInternally = false;
        }
    }
}

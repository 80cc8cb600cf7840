// System
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;

// SharedUtils
using SharedLogicUtils;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DebugReporting;
using SharedLogicUtils.Config;
using SharedLogicUtils.Config.LocalConfig;
using SharedLogicUtils.Config.Models;

// SDK
using RainierClientSDK.Config;

// Unity
using UnityEngine;

// MatchLogic
using Rainier.Configurations;
using RainierClientSDK;
using AltUnityTesterNameSpace;
using RainierClientSDK.source.Inventory.Deck;
using SharedSDKUtils;

/// <summary>
/// A singleton manager that sends every config document request, fetch or cache read, through the
/// SDK's config loader. It maps each ConfigDocumentType to a document name and version.
/// </summary>
public class ConfigManager : ManagerSingleton<ConfigManager>
{
    // Don't reorder these as it will break revision indexing
    public enum ConfigDocumentType
    {
        /// <summary>
        /// none (0) and count are sentinels. The loops over document types run from 1 up to count,
        /// so every value between them needs a name in GetConfigDocumentName.
        /// </summary>
        none,
        sample_document,
        asset_bundle_manifest,
        season_data,
        item_set_database,
        shop_layout_pages,
        card_filters,
        deck_import_data,
        set_manifest,
        booster_manifest,
        card_databases_manifest,
        rarity_manifest,
        count
    }

    /// <summary>
    /// Types missing from this map get "0" from GetConfigVersion. sample_document uses "0", while
    /// the others use "0.0".
    /// </summary>
    private static readonly Dictionary<ConfigDocumentType, string> configDocumentVersions = new Dictionary<ConfigDocumentType, string>()
    {
        { ConfigDocumentType.sample_document, "0" },
        { ConfigDocumentType.asset_bundle_manifest, "0.0" },
        { ConfigDocumentType.season_data, "0.0" },
        { ConfigDocumentType.item_set_database, "0.0" },
        { ConfigDocumentType.shop_layout_pages, "0.0" },
        { ConfigDocumentType.card_filters, "0.0" },
        { ConfigDocumentType.deck_import_data, "0.0" },
        { ConfigDocumentType.set_manifest, "0.0" },
        { ConfigDocumentType.booster_manifest, "0.0" },
        { ConfigDocumentType.card_databases_manifest, "0.0" },
        { ConfigDocumentType.rarity_manifest, "0.0" },
    };

    /// <summary>
    /// Assigned in Initialize from the SDK ClientHandler. Every GetConfigLoader overload returns
    /// this one loader, whatever the document id.
    /// </summary>
    private IConfigLoader serviceConfigLoader;
    /// <summary>
    /// Taken from the same GameObject in Initialize. Its Init must run before ClearCache, which
    /// uses its loader.
    /// </summary>
    private LocalConfigManager localConfigManager;
    /// <summary>
    /// Raised once after UpdateAllRegisteredConfigDocumentsAsync has gone through every type, even
    /// if some updates failed.
    /// </summary>
    public static Action OnUpdateConfig;

    public override List<Type> Dependencies 
    {
        get => new List<Type>() { typeof(DebugManager), typeof(NetworkManager) };
    }

    public static string configDocPath => Path.Combine(Application.persistentDataPath, "config-cache");

    /// <summary>
    /// Returns null for none, count and any type without a case. Callers treat a null or empty
    /// result as "skip this type" or "return null".
    /// </summary>
    private static string GetConfigDocumentName(ConfigDocumentType type)
    {
        switch (type)
        {
            case ConfigDocumentType.sample_document: return "sample-config-data";
            case ConfigDocumentType.asset_bundle_manifest: return "asset-bundle-manifest";
            case ConfigDocumentType.season_data: return "season_current";
            case ConfigDocumentType.item_set_database: return "item-set-database";
            case ConfigDocumentType.shop_layout_pages: return "shoplayoutPages";
            case ConfigDocumentType.card_filters: return "cardFilters";
            case ConfigDocumentType.deck_import_data: return "deckImportData";
            case ConfigDocumentType.set_manifest: return "set-manifest";
            case ConfigDocumentType.booster_manifest: return "booster-compendium";
            case ConfigDocumentType.card_databases_manifest: return "card-databases-manifest";
            case ConfigDocumentType.rarity_manifest: return "rarity-manifest";
            default: return null;
        }
    }

    /// <summary>
    /// Examples: season_data gives "0.0", sample_document gives "0", and none, which has no entry,
    /// also gives "0".
    /// </summary>
    private static string GetConfigVersion(ConfigDocumentType type)
    {
        if (!configDocumentVersions.TryGetValue(type, out var version))
        {
            version = "0";
        }
        return version;
    }

    /// <summary>
    /// The order matters here. The loader and the local manager are set up first, because the
    /// initial fetch and the cache listing both use serviceConfigLoader.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        serviceConfigLoader = RainierClientSDK.ClientHandler.instance.ConfigLoader;
        localConfigManager = gameObject.GetComponent<LocalConfigManager>();
        localConfigManager.Init();

        // -- Service Configs --
        var task = InitializeConfigs((error) => { }); // No Error, continue for pre-download
        // The coroutine polls once per frame until the task finishes. A faulted task also counts
        // as completed, so its exception is not observed here.
        while (!task.IsCompleted)
        {
            yield return null;
        }

        // First document is default = 0
        var types = Enum.GetValues(typeof(ConfigDocumentType)) as ConfigDocumentType[];
        for (int i = 1; i < (int)ConfigDocumentType.count; ++i)
        {
            var type = types[i];
            var documentName = GetConfigDocumentName(type);
            if (string.IsNullOrEmpty(documentName))
            {
                Debug.LogError("[ConfigManager] You need to add a config document name for this document type: " + type);
            }
        }
        UpdateDebugConfigList();

        yield return null;
    }

    // ---------------------
    //  Init
    // ---------------------
    private async Task InitializeConfigs(Action<ErrorResponse> onError)
    {
        // The literal is the season_data name and version joined with an underscore, the same id
        // form that GetDataFromCachedConfig compares against.
        await GetDocumentAsync("season_current_0.0", onError);
    }

    /// <summary>
    /// WARNING:
    /// Using the ConfigLoader directly is not recommended
    /// You should use all the static methods on this class
    /// instead, which will deal with config lookup.
    /// 
    /// This should only be used for querying and accessing
    /// service configs such as telemetry, pushnotifications
    /// etc. 
    /// </summary>
    /// <returns></returns>
    public IConfigLoader GetServicesConfigLoader()
    {
        return serviceConfigLoader;
    }

    private void UpdateDebugConfigList()
    {
        // Lists the ids the loader reports as cached, one log line each, for debugging only.
        var configRevisions = serviceConfigLoader.GetCachedConfigList();
        Debug.LogFormat("Configs cached:");
        foreach (var c in configRevisions)
        {
            Debug.LogFormat("Config '{0}'", c);
        }
    }

    /// <summary>
    /// Deletes the cache folder with everything in it, clears both loaders' caches, and then
    /// creates the folder again empty so later writes have somewhere to go.
    /// </summary>
    private void ClearConfigCache()
    {
        if (Directory.Exists(configDocPath))
        {
            Directory.Delete(configDocPath, true);
        }

        localConfigManager.ClearCache();
        serviceConfigLoader.ClearCache();

        Directory.CreateDirectory(configDocPath);
    }

    /// <summary>
    /// Fetches every registered document one after another, each await finishing before the next
    /// request starts. A failure is logged, and the loop carries on.
    /// </summary>
    private async Task UpdateAllRegisteredConfigDocumentsAsync()
    {
        var types = Enum.GetValues(typeof(ConfigDocumentType)) as ConfigDocumentType[];
        for (int i = 1; i < (int)ConfigDocumentType.count; ++i)
        {
            var type = types[i];
            var documentName = GetConfigDocumentName(type);
            if (string.IsNullOrEmpty(documentName))
            {
                continue;
            }

            var version = GetConfigVersion(type);

            var loader = GetConfigLoader(documentName, version);
            var configDoc = await loader.GetDocumentAsync(documentName, version, null);
            var documentId = ConfigUtils.GetDocumentID(documentName, version);

            // This only logs. It doesn't change which loader served the document.
            if (localConfigManager.usingLocal)
            {
                Debug.LogFormat("Document '{0}' is using local config", documentId);
            }

            // A document with an empty id is counted as a failed update.
            if (!string.IsNullOrEmpty(configDoc.id))
            {
                Debug.LogFormat("Document '{0} v{1}' was updated! Revision {2}", configDoc.documentName,
                    configDoc.version, configDoc.revision);
            }
            else
            {
                Debug.LogErrorFormat("Failed to update document {0}", documentName);
            }
        }

        OnUpdateConfig?.Invoke();
    }

    /// <summary>
    /// Looks up and donwloads a config doc if not available. Performs a keyed
    /// lookup the document.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="documentName"></param>
    /// <param name="key"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public static async Task<T> GetDataFromConfigAsync<T>(string documentName, string key, string version) where T : class
    {
        // The document id is built from the name and version only to pick the loader. The lookup
        // itself goes by name, version and key, with no error callback.
        var configLoader = ManagerSingleton<ConfigManager>.instance.GetConfigLoader(ConfigUtils.GetDocumentID(documentName, version));
        return await configLoader.GetValueAsync<T>(documentName, version, key, null);
    }

    /// <summary>
    /// Looks up and donwloads a config doc if not available. Performs a keyed
    /// lookup the document.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="id"></param>
    /// <param name="key"></param>
    /// <param name="onError"></param>
    /// <returns></returns>
    public static async Task<T> GetDataFromConfigAsync<T>(string id, string key, Action<ErrorResponse> onError) where T : class
    {
        var configLoader = ManagerSingleton<ConfigManager>.instance.GetConfigLoader(id);
        return await configLoader.GetValueAsync<T>(id, key, onError);
    }

    /// <summary>
    /// Looks up and donwloads a config doc if not available. Performs a keyed
    /// lookup the document.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="type"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static async Task<T> GetDataFromConfigAsync<T>(ConfigDocumentType type, string key, string overrideVersion = "") where T : class
    {
        // Types without a document name return null before any request is made.
        var documentName = GetConfigDocumentName(type);
        if (string.IsNullOrEmpty(documentName))
        {
            return null;
        }

        var documentVersion = overrideVersion;
        // An empty or null overrideVersion means the registered version is used. For example,
        // season_data with no override asks for "season_current" at "0.0", while an override of
        // "1.0" asks for "1.0".
        if (string.IsNullOrEmpty(overrideVersion))
        {
            documentVersion = GetConfigVersion(type);
        }

        // Errors are swallowed by the empty callback, so a failure shows up only as whatever value
        // the loader returns.
        var t = await ManagerSingleton<ConfigManager>.instance.GetConfigLoader(documentName, documentVersion)
                        .GetValueAsync<T>(documentName, documentVersion, key, (error) => { });

        return t;
    }

    /// <summary>
    /// Will download the config document if necessary and return the
    /// parsed document type
    /// </summary>
    /// <param name="documentName"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public static async Task<ConfigDocument> GetDocumentAsync(string documentName, string version, Action<ErrorResponse> onError)
    {
        return await GetDocumentAsync(ConfigUtils.GetDocumentID(documentName, version), onError);
    }

    /// <summary>The named document of the given version from this manager's loader, or null when it fails.</summary>
    public Task<ConfigDocument> RequestConfigAsync(string documentName, string version)
    {
        // Unlike the static overloads, this doesn't go through the singleton instance, so it needs
        // no null check and uses this object's loader directly.
        string id = ConfigUtils.GetDocumentID(documentName, version);
        return GetConfigLoader(id).GetDocumentAsync(id, null);
    }

    /// <summary>
    /// Will download the config document if necessary and return the
    /// parsed document type
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onError"></param>
    /// <returns></returns>
    public static async Task<ConfigDocument> GetDocumentAsync(string id, Action<ErrorResponse> onError)
    {
        // Returns null without a request when the manager singleton is absent.
        var configInstance = ManagerSingleton<ConfigManager>.instance;
        if (configInstance == null)
        {
            return default;
        }

        var configLoader = configInstance.GetConfigLoader(id);
        return await configLoader.GetDocumentAsync(id, onError);
    }

    public static async Task<T> GetValueAsync<T>(string id, string keyName, Action<ErrorResponse> onError) where T : class
    {
        var configInstance = ManagerSingleton<ConfigManager>.instance;
        if (configInstance == null)
        {
            return default;
        }

        var configLoader = configInstance.GetConfigLoader(id);
        return await configLoader.GetValueAsync<T>(id, keyName, onError);
    }

    /// <summary>
    /// Reads only what is already cached; nothing is downloaded. The document name is not
    /// null-checked here, unlike in the async typed overload.
    /// </summary>
    public static T GetDataFromCachedConfig<T>(ConfigDocumentType type, string key, string overrideVersion = "") where T : class
    {
        var documentName = GetConfigDocumentName(type);
        var documentVersion = overrideVersion;
        if (string.IsNullOrEmpty(overrideVersion))
        {
            documentVersion = GetConfigVersion(type);
        }

        var doc = ManagerSingleton<ConfigManager>.instance.GetConfigLoader(documentName, documentVersion)
                                .GetCachedDocument(documentName, documentVersion, (error) => { });
        T val;
        // An error is logged only when the key is missing, the cached document's id doesn't match
        // the expected name_version id, and local configs are off. A missing key in a document
        // that is present is not logged.
        if (!doc.TryGetValue(key, out val, null) && doc.id != documentName+"_"+documentVersion && 
            !ManagerSingleton<ConfigManager>.instance.localConfigManager.usingLocal)
        {
            Debug.LogErrorFormat("Config '{0}' not available in service or local! Make sure you've called GetDataFromConfigAsync() beforehand, otherwise maybe data is inaccurate on next call", doc.id);
        }
        // When the key isn't found, val holds whatever TryGetValue put in its out parameter.
        return val;
    }

    /// <summary>
    /// Reads the cached revision from the service loader only, with no download.
    /// </summary>
    public static string GetRevisionFromCachedConfig(ConfigDocumentType documentType)
    {
        var instance = ManagerSingleton<ConfigManager>.instance;

        var doc = instance.serviceConfigLoader.GetCachedDocument(GetConfigDocumentName(documentType), GetConfigVersion(documentType), (error) => { });
        return doc.revision;
    }

    public static async Task<bool> IsNewerRevisionAvailable(ConfigDocumentType documentType, bool forceLocal=false)
    {
        var instance = ManagerSingleton<ConfigManager>.instance;

        // The revision currently cached is captured before the fetch, because the fetch may
        // replace that cached document.
        var docServ = instance.serviceConfigLoader.GetCachedDocument(GetConfigDocumentName(documentType), GetConfigVersion(documentType), (error) => { });
        var currentRev = "";

        currentRev = docServ.revision;
        
        var task = GetDocumentAsync(GetConfigDocumentName(documentType), GetConfigVersion(documentType), (error) => {});
        // WhenAny with a single task waits for it to finish without rethrowing its exception, so
        // the IsFaulted check can run before Result is read.
        await Task.WhenAny(task);
        if (task.IsFaulted)
        {
            return false;
        }
        else 
        {
            // Any difference in revision counts as newer, including the case where nothing was
            // cached before.
            return !(task.Result.revision == currentRev);
        }
    }

    /// <summary>
    /// Looks in all config providers in the config loader for an existing
    /// config document and looks for a keyed value in that document.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="id"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static T GetDataFromCachedConfig<T>(string id, string key) where T : class
    {
        return ManagerSingleton<ConfigManager>.instance.GetConfigLoader(id)
                        .GetCachedValue<T>(id, key, (error) => { });
    }

    public IConfigLoader GetConfigLoader(string documentName, string documentVersion)
    {
        return GetConfigLoader(ConfigUtils.GetDocumentID(documentName, documentVersion));
    }

    /// <summary>
    /// The id is not used. Every document goes through the service loader.
    /// </summary>
    public IConfigLoader GetConfigLoader(string documentId)
    {
        return serviceConfigLoader;
    }
}

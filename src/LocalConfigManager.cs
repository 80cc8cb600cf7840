// System
using System;
using System.IO;
using System.Collections.Generic;

// SharedUtils
using SharedLogicUtils;
using SharedLogicUtils.Config;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.Config.LocalConfig;

// SDK
using RainierClientSDK.Config;

// Unity
using UnityEngine;

// MatchLogic
using Rainier.Configurations;

/// <summary>
/// A component, read by ConfigManager from the same GameObject, that owns a local config loader
/// rooted at config-cache-local. It also records which document ids have a local copy written.
/// </summary>
public class LocalConfigManager : MonoBehaviour
{
    /// <summary>
    /// Each group's on/off flag is kept in PlayerPrefs under "LocalConfig" plus the group name, for
    /// example "LocalConfigBATTLE_PASS".
    /// </summary>
    public enum LocalGroupType
    {
        GLOBAL,
        MANUAL,
        MAIN_MENU,
        BATTLE_PASS,
    }

    public class ConfigGroupData
    {
        public string friendlyName;
        public ConfigData[] configAssets;
        public TextAsset[] configJson;
        public string configFolderLocalPath;
    }

    public ConfigData[] additionalConfigAssets;
    public TextAsset[] additionalConfigJson;

    public static string localConfigDocPath => Path.Combine(UnityEngine.Application.persistentDataPath, "config-cache-local");
    public IConfigLoader localConfigLoader { get; private set; }
    public bool usingLocal { get; private set; }

    /// <summary>
    /// An id is added only after its file is written successfully. UseLocal checks this set, and
    /// ClearCache empties it.
    /// </summary>
    private HashSet<string> localConfigLookup = new HashSet<string>();

    public bool useSystemTime = true;
    public string customLocalTime = "";
    public List<ConfigGroupData> configGroups = new List<ConfigGroupData>();

    /// <summary>
    /// Must be called before ClearCache, which uses localConfigLoader. It also resets usingLocal to
    /// false.
    /// </summary>
    public void Init()
    {
        localConfigLoader = new LocalConfigLoader(localConfigDocPath, true);
        usingLocal = false;
    }

    public bool UseLocal(string documentId)
    {
        return localConfigLookup.Contains(documentId);
    }

    private void SetupDebugCommands()
    {
        
    }

    public void ClearCache()
    {
        localConfigLoader.ClearCache();
        this.localConfigLookup.Clear();
    }

    void CacheLocalFiles()
    {

    }

    void StoreLocalFile(string documentName, string documentVersion, string documentText)
    {
        var documentId = ConfigUtils.GetDocumentID(documentName, documentVersion);
        StoreLocalFile(documentId, documentText);
    }

    void StoreLocalFile(string documentId, string documentText)
    {
        // Each document goes to its own file, named after the id with a .json suffix, inside the
        // local cache folder.
        var path = Path.Combine(localConfigDocPath, documentId + ".json");
        try
        {
            File.WriteAllText(path, documentText);
            // The id is registered only after the write succeeds. The set ignores an id that is
            // already there.
            localConfigLookup.Add(documentId);
        }
        catch (IOException exception)
        {
            // Write failures are printed to the console and not rethrown, so the caller cannot
            // tell that the file is missing.
            Console.WriteLine("failed to write config '" + documentId + "' to path '" + path + "'" +
                                          string.Format(" because IOException exception '{0}'", exception));
        }
        catch (AccessViolationException exception)
        {
            Console.WriteLine("failed to write config '" + documentId + "' to path '" + path + "'" +
                                          string.Format(" because AccessViolationException exception '{0}'", exception));
        }
    }

    public static bool GetLocalEnabled(LocalGroupType configGroup)
    {
        // A group that has never been set reads as disabled, because the default value 0 is not 1.
        return PlayerPrefs.GetInt(GetLocalKey(configGroup), 0) == 1;
    }

    public static void SetLocalEnabled(LocalGroupType configGroup, bool on)
    {
        PlayerPrefs.SetInt(GetLocalKey(configGroup), on ? 1 : 0);
    }

    static string GetLocalKey(LocalGroupType configGroup)
    {
        return "LocalConfig" + configGroup;
    }
}

/*
 * Declares a serializable config entry that holds AssetBundleEndpoints, and a config document
 * asset listed in the editor's create menu that stores an array of those entries.
 */
using RainierClientSDK.source.Data;
using UnityEngine;

namespace Rainier.Configurations {
    [System.Serializable]
    public class ConfigEntryAssetBundleManifest : ConfigEntry<AssetBundleEndpoints> { }

    [CreateAssetMenu(fileName =
                     "Asset Bundle Manifest",
                     menuName = "SES/Config Document/Asset Bundle Manifest",
                     order = 0)]
    public class AssetBundleManifestConfig : ConfigData {
        public const string KEY_ENDPOINTS = "endpoints";

        public ConfigEntryAssetBundleManifest[] values;
    }
}

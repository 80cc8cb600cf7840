// Replacement for the maker's asset-bundle library: the manifest listing the bundles that can be loaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.AssetBundleSystem
{
    public class AssetManifest : ScriptableObject
    {
        [Serializable]
        public class ManifestEntry
        {
            public string assetName;
            public string hash;
        }

        public List<ManifestEntry> assetList = new List<ManifestEntry>();
    }

    public enum AssetBundleLogLevel
    {
        None,
        Error,
        Warning,
        Info,
        Verbose
    }

    public enum ReturnCodes
    {
        SUCCESS = 0,
        BUNDLE_NOT_LOADED,
        ASSET_NOT_FOUND
    }

    public class AssetBundleSettings : ScriptableObject
    {
        private static AssetBundleSettings _instance;

        public AssetBundleLogLevel logLevel = AssetBundleLogLevel.Warning;

        public static AssetBundleSettings instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = Resources.Load<AssetBundleSettings>("AssetBundleSettings");
                    if (!_instance)
                        _instance = CreateInstance<AssetBundleSettings>();
                }
                return _instance;
            }
        }
    }

    /// <summary>A bundle as the bundle explorer lists it.</summary>
    public class AssetBundleObject
    {
        public string bundleName;

        public AssetBundle GetAssetBundle()
        {
            return AssetBundleManager.instance ? AssetBundleManager.instance.GetLoadedAssetBundle(bundleName) : null;
        }
    }
}

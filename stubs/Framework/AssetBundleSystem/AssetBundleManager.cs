// Replacement for the maker's asset-bundle library: the bundle manager; with no asset bundles, a bundle is a shipped Resources/<bundle> folder and an asset Resources/<bundle>/<asset>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.NetworkSystem;
using Newtonsoft.Json;
using UnityEngine;

namespace LANNOLIX.AssetBundleSystem
{
    public class AssetBundleManager : MonoBehaviour
    {
        public static class ErrorType { public const int None = 0; }
        public static class Error { public const int NONE = 0; }
        public static class ErrorCodes { public const int None = 0; }
        public static class ERROR { public const int NONE = 0; }

        public class AssetRequest
        {
            public static class Error { public const int NoError = 0; }

            public string bundleName;
            public string assetName;
            public string resourcesPath;
            public int error;
        }

        public class AssetRequest<T> : AssetRequest where T : UnityEngine.Object
        {
            public enum ERROR_TYPE
            {
                NO_ERROR = 0,
                BUNDLE_NOT_FOUND,
                ASSET_NOT_FOUND
            }

            public T asset;
            public List<T> typeAssetArray;
        }

        public struct LoadParams
        {
            public string bundleName;
            public string bundleKey;
            public bool keepAlive;
            public int priority;
            public float timeoutInSeconds;
            public YieldCommandDelegate<RestProgress> progressDelegate;
        }

        private class LoadedBundle
        {
            public readonly HashSet<string> keys = new HashSet<string>();
            public bool keepAlive;
            public readonly List<IParamCommand<string>> onUnload = new List<IParamCommand<string>>();
            public AssetBundle bundle;
        }

        public static AssetBundleManager instance { get; private set; }

        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        private readonly Dictionary<string, LoadedBundle> loaded = new Dictionary<string, LoadedBundle>();
        private readonly HashSet<string> loading = new HashSet<string>();
        private readonly HashSet<string> hiddenBundles = new HashSet<string>();
        private AssetManifest manifest;
        private bool remoteManifestError;

        private void Awake()
        {
            if (!instance)
                instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        private static string ResourcesRoot => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Reads a manifest (JSON with an "assetList" of {assetName, hash}) from a file path or file:// address (a relative one from the
        /// current, the player's, folder), with or without ".json"; anything else is a manifest error.</summary>
        public IEnumerator LoadAssetManifest(string path)
        {
            remoteManifestError = true;
            yield return null;
            string file = path ?? "";
            if (file.StartsWith("file://"))
            {
                file = file.Substring("file://".Length);
                file = Path.GetFullPath(file);
            }
            if (!File.Exists(file) && File.Exists(file + ".json"))
                file += ".json";
            if (file.Contains("://") || !File.Exists(file))
            {
                Debug.LogWarning("AssetBundleManager: no manifest at " + path);
                yield break;
            }
            try
            {
                AssetManifest read = ScriptableObject.CreateInstance<AssetManifest>();
                JsonConvert.PopulateObject(File.ReadAllText(file), read);
                if (manifest)
                    manifest.assetList.AddRange(read.assetList);
                else
                    manifest = read;
                remoteManifestError = false;
            }
            catch (JsonException e)
            {
                Debug.LogWarning("AssetBundleManager: bad manifest " + path + ": " + e.Message);
            }
        }

        public bool HasRemoteManifestError() => remoteManifestError;

        public string GetManifestText() => manifest ? JsonConvert.SerializeObject(manifest.assetList) : "";

        public bool DoesAssetBundleExist(string bundleName)
        {
            if (string.IsNullOrEmpty(bundleName) || hiddenBundles.Contains(bundleName))
                return false;
            return Directory.Exists(Path.Combine(ResourcesRoot, bundleName))
                || (manifest && manifest.assetList.Exists(e => e != null && e.assetName == bundleName));
        }

        public bool IsAssetBundleLoaded(string bundleName) => bundleName != null && loaded.ContainsKey(bundleName);

        public bool IsAssetBundleCurrentlyLoading(string bundleName) => bundleName != null && loading.Contains(bundleName);

        /// <summary>Completes on the next frame; the bundle is loaded when its Resources folder ships.</summary>
        public IEnumerator LoadAssetBundle(LoadParams loadParams)
        {
            string name = loadParams.bundleName;
            if (string.IsNullOrEmpty(name))
                yield break;
            loading.Add(name);
            yield return null;
            loading.Remove(name);
            var progress = new RestProgress();
            if (!hiddenBundles.Contains(name) && Directory.Exists(Path.Combine(ResourcesRoot, name)))
            {
                if (!loaded.TryGetValue(name, out LoadedBundle bundle))
                    loaded[name] = bundle = new LoadedBundle();
                bundle.keys.Add(loadParams.bundleKey ?? "");
                bundle.keepAlive |= loadParams.keepAlive;
            }
            else if (AssetBundleSettings.instance.logLevel >= AssetBundleLogLevel.Info)
            {
                Debug.Log("AssetBundleManager: no bundle " + name);
            }
            progress.CurrentProgress = 1f;
            if (loadParams.progressDelegate != null)
                StartCoroutine(loadParams.progressDelegate(progress));
        }

        public IEnumerator LoadAssetBundle(string bundleName, string bundleKey)
        {
            return LoadAssetBundle(new LoadParams { bundleName = bundleName, bundleKey = bundleKey });
        }

        /// <summary>The streaming-assets folder named is not used: bundles are looked for as in LoadAssetBundle.</summary>
        public IEnumerator Testing_LoadStreamingAssetBundle(LoadParams loadParams, string streamingAssetsFolder = "") => LoadAssetBundle(loadParams);

        /// <summary>A loaded bundle as an engine AssetBundle reading its Resources/&lt;bundle&gt; folder, else null; onUnload runs when it is unloaded.</summary>
        public AssetBundle GetLoadedAssetBundle(string bundleName, IParamCommand<string> onUnload = null)
        {
            if (bundleName == null || !loaded.TryGetValue(bundleName, out LoadedBundle bundle))
                return null;
            if (onUnload != null)
                bundle.onUnload.Add(onUnload);
            if (!bundle.bundle)
                bundle.bundle = AssetBundle.LoadFromFile(Path.Combine(ResourcesRoot, bundleName));
            return bundle.bundle;
        }

        public void UnloadAssetBundle(string bundleName, string bundleKey = null, bool clearKeepAlive = false, bool forceUnload = false, bool removeInstances = true)
        {
            if (bundleName == null || !loaded.TryGetValue(bundleName, out LoadedBundle bundle))
                return;
            bundle.keys.Remove(bundleKey ?? "");
            if (clearKeepAlive)
                bundle.keepAlive = false;
            if (!forceUnload && (bundle.keys.Count > 0 || bundle.keepAlive))
                return;
            loaded.Remove(bundleName);
            if (bundle.bundle)
                bundle.bundle.Unload(removeInstances);
            foreach (IParamCommand<string> command in bundle.onUnload)
                command.Execute(bundleName);
        }

        public T LoadAssetFromAssetBundle<T>(string bundleName, string assetName, string assetSuffix = "") where T : UnityEngine.Object
        {
            return LoadAssetFromAssetBundle<T>(bundleName, assetName, out ReturnCodes _, assetSuffix);
        }

        public T LoadAssetFromAssetBundle<T>(string bundleName, string assetName, out ReturnCodes returnCode, string assetSuffix = "") where T : UnityEngine.Object
        {
            T asset = string.IsNullOrEmpty(bundleName) || string.IsNullOrEmpty(assetName) || hiddenBundles.Contains(bundleName)
                ? null
                : Resources.Load<T>(bundleName + "/" + assetName + assetSuffix);
            returnCode = asset ? ReturnCodes.SUCCESS : ReturnCodes.ASSET_NOT_FOUND;
            return asset;
        }

        /// <summary>Completes on the next frame with the asset from Resources/&lt;bundle&gt;/&lt;asset&gt;, else from the request's Resources path, else an error.</summary>
        public IEnumerator LoadAssetFromAssetBundleAsync<T>(AssetRequest<T> request) where T : UnityEngine.Object
        {
            yield return null;
            if (request == null)
                yield break;
            request.asset = LoadAssetFromAssetBundle<T>(request.bundleName, request.assetName);
            if (!request.asset && !string.IsNullOrEmpty(request.resourcesPath) && !string.IsNullOrEmpty(request.assetName))
                request.asset = Resources.Load<T>(request.resourcesPath + request.assetName);
            request.error = request.asset ? 0 : (int)AssetRequest<T>.ERROR_TYPE.ASSET_NOT_FOUND;
        }

        /// <summary>Fills typeAssetArray with the bundle's assets of the type (those under Resources/&lt;bundle&gt;).</summary>
        public IEnumerator LoadAssetTypeFromAssetBundleAsync<T>(AssetRequest<T> request) where T : UnityEngine.Object
        {
            yield return null;
            if (request == null)
                yield break;
            request.typeAssetArray = null;
            string folder = string.IsNullOrEmpty(request.bundleName) ? null : Path.Combine(ResourcesRoot, request.bundleName);
            if (folder != null && !hiddenBundles.Contains(request.bundleName) && Directory.Exists(folder))
            {
                var assets = new List<T>();
                foreach (string file in Directory.GetFiles(folder))
                {
                    T asset = Resources.Load<T>(request.bundleName + "/" + Path.GetFileNameWithoutExtension(file));
                    if (asset)
                        assets.Add(asset);
                }
                if (assets.Count > 0)
                    request.typeAssetArray = assets;
            }
            request.error = request.typeAssetArray != null ? 0 : (int)AssetRequest<T>.ERROR_TYPE.ASSET_NOT_FOUND;
        }

        /// <summary>Debug: hides the bundles that carry one of the suffixes, but the listed ones to keep.</summary>
        public void Debug_ClearAvailableBundlesWithMods(IEnumerable<string> suffixes, IEnumerable<string> keep)
        {
            var keepSet = new HashSet<string>(keep ?? new string[0]);
            var suffixList = new List<string>(suffixes ?? new string[0]);
            var names = new List<string>(loaded.Keys);
            if (manifest)
                names.AddRange(manifest.assetList.ConvertAll(e => e?.assetName));
            foreach (string name in names)
            {
                if (name == null || keepSet.Contains(name))
                    continue;
                if (suffixList.Exists(s => !string.IsNullOrEmpty(s) && name.EndsWith(s)))
                {
                    hiddenBundles.Add(name);
                    loaded.Remove(name);
                }
            }
        }
    }
}

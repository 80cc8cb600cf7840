/*
 * Starts loading asset bundles for a match and later unloads them under the same bundle key.
 * StartPreload requests the inspector list plus the caller's extra names. It skips any bundle the
 * AssetBundleManager already holds or that was requested earlier in the same call, and records
 * each requested name so UnloadAll can release exactly those.
 */
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using UnityEngine;

/// <summary>
/// Preloads all necessary prefabs that is shared for all match modules
/// </summary>
public class BundlePreloader : MonoBehaviour
{
    [SerializeField] private List<string> preloadBundleList = new List<string>(); //bundles to preload for match
    private HashSet<string> loadedBundles = new HashSet<string>();
    private string loadedKey = "";

    /// <summary>
    /// Loads run as coroutines on this component and are not awaited, so the method returns before
    /// they finish. A timeout applies only to the additional bundles and only when above zero. Each
    /// call clears the record of the previous call.
    /// </summary>
    public void StartPreload(List<string> additionalPreloads, string bundleKey, int timeout = 0)
    {
        loadedBundles.Clear();
        loadedKey = bundleKey;

        foreach (var bundle in preloadBundleList)
        {
            if (!AssetBundleManager.instance.IsAssetBundleLoaded(bundle) && !loadedBundles.Contains(bundle))
            {
                AssetBundleManager.LoadParams loadParams = default(AssetBundleManager.LoadParams);
                loadParams.bundleName = bundle;
                loadParams.bundleKey = bundleKey;
                loadParams.keepAlive = true;
                StartCoroutine(AssetBundleManager.instance.LoadAssetBundle(loadParams));
                loadedBundles.Add(bundle);
            }
        }

        foreach (var bundle in additionalPreloads)
        {
            if (!AssetBundleManager.instance.IsAssetBundleLoaded(bundle) && !loadedBundles.Contains(bundle))
            {
                AssetBundleManager.LoadParams loadParams = default(AssetBundleManager.LoadParams);
                loadParams.bundleName = bundle;
                loadParams.bundleKey = bundleKey;
                loadParams.keepAlive = true;
                if (timeout > 0)
                    loadParams.timeoutInSeconds = timeout;

                StartCoroutine(AssetBundleManager.instance.LoadAssetBundle(loadParams));
                loadedBundles.Add(bundle);
            }
        }
    }

    public void UnloadAll()
    {
        // Bundles that were already loaded before StartPreload were never recorded, so they are
        // not unloaded here.
        foreach (var bundle in loadedBundles)
        {
            AssetBundleManager.instance.UnloadAssetBundle(bundle, loadedKey, true, true, true);
        }
    }
}

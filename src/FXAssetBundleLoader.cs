/*
 * Has no display of its own: every hook does nothing, so it only drives the base class's bundle
 * load and unload.
 */
using System.Collections;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;

public class FXAssetBundleLoader : AssetBundleGraphicLoader {
    protected override IEnumerator OnLoadStart(string bundleName)
    {
        base.OnLoadStart(bundleName);

        yield break;
    }
    
    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        yield break;
    }

    protected override void OnLoadFailure(string failedLoadedBundleName)
    {
    }

    protected override void CleanUpGraphic(string unloadedBundleName)
    {
    }
}

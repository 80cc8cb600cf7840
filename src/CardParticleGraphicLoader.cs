/*
 * Loads a texture named after its bundle from that bundle and sets it as the "_Diffuse" texture of
 * a particle system renderer's material. Load failure and cleanup do nothing.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.VFX;

public class CardParticleGraphicLoader : AssetBundleGraphicLoader
{
    [SerializeField] private ParticleSystemRenderer particleSystem;

    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        var sleeveAsset = new AssetBundleManager.AssetRequest<Texture>
        {
            bundleName = loadedAssetName,
            assetName  = loadedAssetName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(sleeveAsset);
        // Renderer.material gives this renderer its own material instance, so other renderers that
        // share the original material are not changed.
        particleSystem.material.SetTexture("_Diffuse", sleeveAsset.asset);
    }

    protected override void OnLoadFailure(string failedLoadedBundleName)
    {
    }


    protected override void CleanUpGraphic(string unloadedBundleName)
    {
    }
}

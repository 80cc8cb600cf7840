/*
 * Puts a texture on a sleeve mesh: the texture named like the bundle is loaded from it, then
 * becomes the material's main texture with a white tint.
 */
using LANNOLIX.AssetBundleSystem;
using System.Collections;
using UnityEngine;

public class CardSleeveAssetBundleLoader : AssetBundleGraphicLoader {
	[SerializeField]
	private MeshRenderer sleeveMesh;

    private string lastLoadedAssetName;

	protected override IEnumerator OnLoadComplete( string loadedAssetName ) {
        lastLoadedAssetName = loadedAssetName;

        // Load the texture and apply it
        AssetBundleManager.AssetRequest<Texture> textureAsset = new AssetBundleManager.AssetRequest<Texture> {
            bundleName = lastLoadedAssetName,
            assetName = lastLoadedAssetName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync( textureAsset );

        // On error the material stays as it was; hasError is not set, so the base class still
        // takes its success path.
        if( textureAsset.error != AssetBundleManager.Error.NONE ) {
            yield break;
        }

        // Reading Renderer.material gives this renderer its own material instance, so other
        // renderers sharing the material are unaffected.
        this.sleeveMesh.material.mainTexture = textureAsset.asset;
        this.sleeveMesh.material.color = Color.white;
	}

	/// <summary>
	/// CleanUpGraphic does nothing here, so a failure leaves the sleeve unchanged.
	/// </summary>
	protected override void OnLoadFailure( string failedLoadedBundleName ) {
        this.CleanUpGraphic( failedLoadedBundleName );
	}

	protected override void CleanUpGraphic( string unloadedBundleName ) {
// Nothing for the CardSleeve Asset Bundle Loader
	}
}

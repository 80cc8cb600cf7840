/*
 * Textures a deck box mesh with the bundle's same-named texture, tinting it white on success and
 * black on failure or cleanup.
 */
using LANNOLIX.AssetBundleSystem;
using System.Collections;
using UnityEngine;

public class DeckBoxAssetBundleLoader : AssetBundleGraphicLoader {
	[SerializeField]
	private MeshRenderer boxMesh;

	protected override IEnumerator OnLoadComplete( string loadedAssetName ) {
        // Load the texture and apply it
        AssetBundleManager.AssetRequest<Texture> textureAsset = new AssetBundleManager.AssetRequest<Texture> {
            bundleName = loadedAssetName,
            assetName = loadedAssetName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync( textureAsset );

        // On error nothing changes and hasError is not set, so the base class still takes its
        // success path.
        if( textureAsset.error != AssetBundleManager.Error.NONE ) {
            yield break;
        }

        this.boxMesh.material.mainTexture = textureAsset.asset;
        this.boxMesh.material.color = Color.white;
	}

	protected override void OnLoadFailure( string failedLoadedBundleName ) {
        this.CleanUpGraphic( failedLoadedBundleName );
	}

	protected override void CleanUpGraphic( string unloadedBundleName ) {
        // Black tint marks the box as unloaded or failed.
        this.boxMesh.material.color = Color.black;
	}
}

/*
 * Sets an Image's sprite, with a centred pivot, from the bundle's Texture2D of the same name. It
 * does so only when the bundle exists and an Image is assigned; failure and cleanup leave the
 * Image unchanged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.AssetBundleSystem;

/// <summary>
/// Loads assets onto Image and Image-like components.
/// </summary>
public class ImageAssetBundleLoader : AssetBundleGraphicLoader {
	public Image image;

	protected override IEnumerator OnLoadComplete( string loadedAssetName ) {
        // A missing bundle or unassigned Image ends quietly, with no error flagged.
        if (AssetBundleManager.instance.DoesAssetBundleExist(loadedAssetName)) {

            if (!this.image) {
                yield break;
            }

		    // Load the texture and apply it
		    AssetBundleManager.AssetRequest<Texture2D> imageAsset = new AssetBundleManager.AssetRequest<Texture2D> {
                bundleName = loadedAssetName,
                assetName = loadedAssetName
            };

		    yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync( imageAsset );

		    // Success is judged by a non-null asset, not by the request's error field.
		    if (imageAsset.asset != null) {
                this.image.sprite = Sprite.Create(imageAsset.asset, new Rect(0, 0, imageAsset.asset.width, imageAsset.asset.height), new Vector2(.5f, .5f));
		    }
        }
	}

	protected override void OnLoadFailure( string failedLoadedBundleName ) {
	}

	protected override void CleanUpGraphic( string unloadedBundleName ) {
	}
}

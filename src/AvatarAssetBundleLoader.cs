using LANNOLIX.AssetBundleSystem;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads the bundle only; nothing is applied to a graphic.
/// </summary>
public class AvatarAssetBundleLoader : AssetBundleGraphicLoader {
	protected override IEnumerator OnLoadComplete( string loadedAssetName ) {
// Nothing for the Avatar Asset Bundle Loader
		yield break;
	}

	protected override void OnLoadFailure( string failedLoadedBundleName )
	{
	}

	protected override void CleanUpGraphic( string unloadedBundleName ) {
// Nothing for the Avatar Asset Bundle Loader
	}
}

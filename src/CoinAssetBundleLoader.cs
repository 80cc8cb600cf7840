/*
 * Shows a coin by putting two materials on a mesh: slot 0 gets the back, slot 1 the face.
 * ParseBundleName maps a requested name to an existing bundle by trying the full name, then the
 * name cut at its last underscore. OnLoadComplete loads every Material in that bundle and picks
 * the face and the back by name. Failure and cleanup tint the current face black instead of
 * removing it.
 */
using LANNOLIX.Material;
using LANNOLIX.AssetBundleSystem;
using System.Collections;
using UnityEngine;

public class CoinAssetBundleLoader : AssetBundleGraphicLoader {
	[SerializeField]
	private MeshRenderer coinMesh;

    /// <summary>
    /// Static, so these flags are shared by every coin loader.
    /// </summary>
    private static bool debugStuffSetup;
    private static bool useShaderFind;

    private void Start() {
        if( !debugStuffSetup ) {
            SetupDebugStuff();
        }
    }

    private static void SetupDebugStuff() {
        debugStuffSetup = true;
    }

    private static bool GetCurrShaderFindValue() {
        return useShaderFind;
    }

    private static void UpdateShaderFindValue( bool newval ) {
        useShaderFind = newval;
    }



    protected override bool IsLoaded() {
        return AssetBundleManager.instance.IsAssetBundleLoaded(this.ParseBundleName(loadedBundleName));
    }

    protected override IEnumerator OnLoadComplete( string loadedAssetName ) {

        // Empty when neither candidate bundle exists.
        string coinClientId = this.ParseBundleName(loadedAssetName);

        if( string.IsNullOrEmpty( coinClientId ) ) {
            // Just wipe out that ol' face, and go back to back only.
            Material[] materials = coinMesh.materials;
            // Slot 1 is the face; the mesh needs at least two material slots.
            materials[1] = null;
            coinMesh.materials = materials;
        }


        // The face material name is the text after the last underscore: "coin_gold" gives "gold";
        // with no underscore LastIndexOf is -1, startIndex 0, and the whole name is used.
        var startIndex = loadedAssetName.LastIndexOf('_') + 1;
        var frontMaterialName = loadedAssetName.Substring(startIndex, loadedAssetName.Length - startIndex);
        var backMaterialName = "back";

        // Load the materials from the bundle
        AssetBundleManager.AssetRequest<Material> materialAssets = new AssetBundleManager.AssetRequest<Material> {
            bundleName = coinClientId,
        };

        // Loads all Material assets of the bundle, not one named asset.
        yield return AssetBundleManager.instance.LoadAssetTypeFromAssetBundleAsync( materialAssets );
        if( materialAssets.error != AssetBundleManager.Error.NONE && materialAssets.typeAssetArray == null ) {
            yield break;
        }

        // Case-insensitive name match for the face.
        Material frontMaterial = materialAssets.typeAssetArray.Find( mat => mat.name.Equals( frontMaterialName, System.StringComparison.OrdinalIgnoreCase ) );

        if( frontMaterial == null ) {
            // The name doesn't exactly match that of the 3D Model's front texture/material name. Let's grab whatever! As long as it's not the back

            frontMaterial = materialAssets.typeAssetArray.Find( mat => !mat.name.Equals( backMaterialName, System.StringComparison.OrdinalIgnoreCase ) );

            if( frontMaterial == null ) {
                yield break;
            }
        }

        Material backMaterial = materialAssets.typeAssetArray.Find( mat => mat.name.Equals( backMaterialName, System.StringComparison.OrdinalIgnoreCase ) );

        if( backMaterial == null ) {
            // The coins bundles will most likely only use one of the backs, so the coins back should be loaded in the coins root bundle.

            backMaterial = Resources.Load<Material>("Coins/Materials/coinback_flipped");
		}

        // Always false, so only useShaderFind turns on the shader swap.
        bool forceReloadShader = false;

        if( useShaderFind || forceReloadShader ) {
            // Looks the shader up again by name and swaps it in only when found.
            var shader = Shader.Find(frontMaterial.shader.name);
            if(shader != null) {
                frontMaterial.shader = shader;
            }
        }

        // Apply the materials
        Material[] renderMaterials = coinMesh.materials;
        // Renderer.materials returns a copy of the array, so the changed array must be assigned
        // back.
        renderMaterials[ 0 ] = backMaterial;

        renderMaterials[ 1 ] = frontMaterial;

        coinMesh.materials = renderMaterials;
    }

    /// <summary>
    /// Runs OnLoadComplete directly, without the base class's load, so the bundle must already be
    /// loaded.
    /// </summary>
    public void TEMP_LoadCoin(string loadedBundleName) {
        StartCoroutine(OnLoadComplete(loadedBundleName));
    }

    protected override void OnLoadFailure( string failedLoadedBundleName ) {
        // CleanUpGraphic ignores its argument and only tints the face.
        this.CleanUpGraphic(""); // Missing Face is handled in the clean up function.
	}

	protected override void CleanUpGraphic( string unloadedBundleName ) {
        // Needs at least two material slots.
        Material front = this.coinMesh.materials[1];
        if( front != null ) {
            front.color = Color.black;
        }
	}

    /// <summary>
    /// "coin_gold_v2" that is not a bundle tries "coin_gold". The cut is tried only with two or
    /// more underscores, since one underscore makes the first and last index equal. Returns "" when
    /// no candidate exists.
    /// </summary>
    public override string ParseBundleName(string fullName)
    {
        if(AssetBundleManager.instance.DoesAssetBundleExist(fullName))
        {
            return fullName;
        }

        var firstUnderScore = fullName.IndexOf('_');
        var lastUnderScore = fullName.LastIndexOf('_');

        if(lastUnderScore > 0 && lastUnderScore > firstUnderScore)
        {
            var trunName = fullName.Substring(0, lastUnderScore);
            if(AssetBundleManager.instance.DoesAssetBundleExist(trunName))
            {
                return trunName;
            }
        }

        return "";
    }
}

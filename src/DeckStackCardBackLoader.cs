/*
 * Loads a texture named after its bundle and applies it to the first material of the deck stack's
 * mesh renderer, resetting that material's color to white. Load failure and cleanup leave the
 * renderer as it was.
 */
using System.Collections;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;

public class DeckStackCardBackLoader : AssetBundleGraphicLoader
{
    [SerializeField]
    private MeshRenderer deckStack;

    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        var assetTexture = new AssetBundleManager.AssetRequest<Texture>
        {
            bundleName = loadedAssetName,
            assetName  = loadedAssetName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(assetTexture);
        if (assetTexture.asset)
        {
            // Renderer.materials gives this renderer its own material instances, so the texture
            // and white tint affect only this deck stack. White keeps the texture's colors
            // unchanged.
            deckStack.materials[0].mainTexture = assetTexture.asset;
            deckStack.materials[0].color = Color.white;
        }
    }

    protected override void OnLoadFailure(string failedLoadedBundleName)
    {
    }

    protected override void CleanUpGraphic(string unloadedBundleName)
    {
    }
}

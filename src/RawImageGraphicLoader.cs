/*
 * Shows a texture from a bundle in a RawImage, taken from an asset with the bundle's own name. On
 * failure or cleanup it puts back the unloadedImage placeholder. DidLoad compares the current
 * texture against that placeholder. SetGrayscale multiplies the shown image by mid-gray, or
 * restores white.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using LANNOLIX.AssetBundleSystem;

public class RawImageGraphicLoader : AssetBundleGraphicLoader
{
    [SerializeField]
    protected RawImage cardImage;
    [SerializeField]
    private Texture unloadedImage;

    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        // Loads only when the bundle is known to the manager and an image is assigned; otherwise
        // the current texture stays.
        if (AssetBundleManager.instance.DoesAssetBundleExist(loadedAssetName) && cardImage)
        {
            var cardTexture = new AssetBundleManager.AssetRequest<Texture>
            {
                bundleName = loadedAssetName,
                assetName  = loadedAssetName
            };

            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardTexture);
            cardImage.texture = cardTexture.asset;
        }
    }

    protected override void OnLoadFailure(string failedLoadedBundleName)
    {
        // A failed load shows the same placeholder that cleanup does.
        CleanUpGraphic(failedLoadedBundleName);
    }

    protected override void CleanUpGraphic(string unloadedBundleName)
    {
        if (cardImage)
        {
            cardImage.texture = unloadedImage;
        }
    }

    public bool DidLoad()
    {
        // True whenever the shown texture is anything other than the placeholder. A texture
        // assigned before any load also counts as loaded.
        return cardImage.texture != unloadedImage;
    }

    /// <summary>
    ///     Tints the loaded graphic a gray tone if isGrayscale is true.
    /// </summary>
    public void SetGrayscale(bool isGrayscale)
    {
        // RawImage multiplies the texture by this color: 0.5 halves every channel, and white
        // leaves the texture unchanged.
        cardImage.color = isGrayscale ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
    }
}

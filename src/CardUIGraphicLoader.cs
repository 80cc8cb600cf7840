/*
 * Loads card art for a RawImage. When a load completes and the bundle exists, a Texture2D is
 * fetched through LoadCardGraphicFromAsset and assigned to the image; if that fails, the error is
 * logged and reported. LoadCardGraphicFromAsset first tries an asset named after the bundle plus
 * an optional suffix. It then falls back to the color texture named in the bundle's material
 * manifest. The result comes back through a Ref holder, which stays untouched if both attempts
 * fail.
 */
using System;
using System.Collections;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.CardShaders;
using LANNOLIX.NewRelic;
using LANNOLIX.UI;
using UnityEngine;
using UnityEngine.UI;

public class CardUIGraphicLoader : RawImageGraphicLoader
{
    public override bool KeepAlive { get; } = true;
    public override int Timeout => 5;

    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        if (AssetBundleManager.instance.DoesAssetBundleExist(loadedAssetName))
        {
            // The image may already be gone, for example if it was destroyed while the bundle was
            // loading.
            if (!cardImage)
            {
                yield break;
            }
            // Iterator methods cannot have out parameters, so the texture is returned through this
            // holder.
            var tryLoadBundle = new _CoreUtils.Ref<Texture2D>(null);
            yield return LoadCardGraphicFromAsset(loadedAssetName.ToLower(), tryLoadBundle, forcedAssetSuffix);
            // The image is checked again because it can be destroyed during the yield above.
            if (tryLoadBundle.Value != null && cardImage)
            {
                cardImage.texture = tryLoadBundle.Value;
            }
            else
            {
                Debug.LogError($"Unable to load card graphic in asset bundle: {loadedAssetName}");
                //--- NEWRELIC: FAILED LOADING CARD IMAGE ---
                ManagerSingleton<NewRelicManager>.instance.api.Post(InsightsEvent.GetSESEvent("FailedCardImageLoad").Add("Location", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).Add("CardID", loadedBundleName).Add("CardType", "LowRes"));
            }
        }
    }

    /// <summary>
    /// Static, so any caller can fetch card art without a loader instance; it yields until both
    /// attempts are done.
    /// </summary>
    public static IEnumerator LoadCardGraphicFromAsset(string assetName, _CoreUtils.Ref<Texture2D> textureRef, string forcedAssetSuffix = "")
    {
        var cardTexture = new AssetBundleManager.AssetRequest<Texture2D>
        {
            bundleName = assetName,
            assetName  = assetName + forcedAssetSuffix
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardTexture);
        if (cardTexture.error == AssetBundleManager.ErrorCodes.None)
        {
            textureRef.Value = cardTexture.asset;  
            yield break;
        }
        
        // The manifest is requested under the lowercased bundle name, while the texture requests
        // use assetName as passed.
        var lowerCaseBundleName = assetName.ToLower();
        var cardMaterialManifest = new AssetBundleManager.AssetRequest<LANNOLIXCardMaterialManifest>
        {
            bundleName = lowerCaseBundleName,
            assetName = "MaterialManifest"
        };
        // The manifest names the color texture used as a fallback.
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardMaterialManifest);
        if (cardMaterialManifest.error != AssetBundleManager.ErrorCodes.None)
        {
            yield break; //abort if the card has no material manifest.
        }
        
        // Second attempt: same bundle, using the texture name that the manifest lists as
        // ColorTexture.
        cardTexture = new AssetBundleManager.AssetRequest<Texture2D>
        {
            bundleName = assetName,
            assetName  = cardMaterialManifest.asset.ColorTexture
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardTexture);
        if (cardTexture.error == AssetBundleManager.ErrorCodes.None)
        {
            textureRef.Value = cardTexture.asset;  
            yield break;
        }
    }
}

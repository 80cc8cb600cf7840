/*
 * Shows the deck box, coin and sleeve textures of a deck on three RawImages. SetupForDeck passes
 * the deck's three names to SetupAssets, which cancels any loads still running and starts one
 * loading coroutine per image; each image shows the default item texture until its texture
 * arrives. The coroutines run on AssetBundleManager.instance, so this component keeps their
 * handles and stops them itself.
 */
using System.Collections;
using System.Collections.Generic;
using SharedSDKUtils;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeckCustomizationTrio : MonoBehaviour
{
    [SerializeField] RawImage deckBox;
    [SerializeField] RawImage flipCoin;
    [SerializeField] RawImage cardSleeve;

    Coroutine coinCo;
    Coroutine boxCo;
    Coroutine sleeveCo;
    
    /// <summary>
    /// The coroutines belong to the manager rather than to this component, so they would keep
    /// running after it is destroyed unless stopped here.
    /// </summary>
    void OnDestroy()
    {
        StopLoadingRoutines();
    }

    private void StopLoadingRoutines()
    {
        if (coinCo != null)
        {
            AssetBundleManager.instance.StopCoroutine(coinCo);
        }

        if (boxCo != null)
        {
            AssetBundleManager.instance.StopCoroutine(boxCo);
        }

        if (sleeveCo != null)
        {
            AssetBundleManager.instance.StopCoroutine(sleeveCo);
        }

        coinCo = boxCo = sleeveCo = null;
    }

    public void SetupForDeck(DeckInfo deckInfo)
    {
        SetupAssets(deckInfo.deckBox, deckInfo.coin, deckInfo.sleeve);
    }

    void SetupAssets(string box, string coin, string sleeve)
    {
        // Stopping first keeps a slower load for a previous deck from assigning its texture after
        // the new deck's.
        StopLoadingRoutines();
        coinCo = AssetBundleManager.instance.StartCoroutine(LoadThumbnailAndAssign(coin, flipCoin));
        boxCo = AssetBundleManager.instance.StartCoroutine(LoadThumbnailAndAssign(box, deckBox));
        sleeveCo = AssetBundleManager.instance.StartCoroutine(LoadThumbnailAndAssign(sleeve, cardSleeve));
    }

    /// <summary>
    /// Loads an asset bundle asynchronously and applies an assigned texture to a target raw image.
    /// </summary>
    /// <param name="assetName">The name of the asset to load.</param>
    /// <param name="targetRenderer">The target raw image to apply the loaded texture to.</param>
    IEnumerator LoadThumbnailAndAssign(string assetName, RawImage targetRenderer)
    {
        if (!targetRenderer)
        {
            yield break;
        }

        targetRenderer.texture = ManagerSingleton<ResourceManager>.instance._defaultItemTexture;

        // The bundle is the asset name plus the -t suffix, and the texture inside carries that
        // same name; e.g. asset "x" loads texture "x-t" from bundle "x-t".
        var loadParams = new AssetBundleManager.LoadParams
        {
            bundleKey = "CustTrio",
            bundleName = assetName + "-t"
        };
        
        yield return AssetBundleManager.instance.LoadAssetBundle(loadParams);

        var assetTexture = new AssetBundleManager.AssetRequest<Texture>
        {
            bundleName = loadParams.bundleName,
            assetName = loadParams.bundleName
        };
        
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(assetTexture);

        // Checked again because the image can be destroyed while the two loads are awaited.
        if (targetRenderer)
        {
            targetRenderer.texture = assetTexture.asset;
        }
    }
}

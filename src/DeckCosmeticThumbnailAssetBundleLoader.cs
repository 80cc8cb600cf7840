/*
 * Shows a deck cosmetic item as a sprite on an Image, a SpriteRenderer, or both. Load accepts only
 * the four deck cosmetic item types, picks the full image or its "-t" thumbnail bundle, and starts
 * the base load. That same name serves as bundle and asset name. The callback given to Load
 * receives true after the sprite is set and false on any failure, including an unsupported item
 * type.
 */
using System;
using System.Collections;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using UnityEngine.UI;

public class DeckCosmeticThumbnailAssetBundleLoader : AssetBundleGraphicLoader {
    [SerializeField]
    private Image cosmeticImage;
    [SerializeField]
    private SpriteRenderer cosmeticSprite;

    public bool loadFullImage;

    /// <summary>
    /// Set by Load; read by OnLoadComplete as the asset name inside the bundle.
    /// </summary>
    private string assetName = "";

    /// <summary>
    /// Load's own callback; Load does not pass callbacks to StartLoad.
    /// </summary>
    private Action<bool> onLoadCompleteCallback;

    public void Load(SharedLogicUtils.source.DataTypes.ItemData itemData, Action<bool> onComplete = null) {
        this.onLoadCompleteCallback = onComplete;

        switch(itemData.itemType) {
        case SharedLogicUtils.source.DataTypes.ItemData.ItemType.DeckCosmeticEmblem:
        case SharedLogicUtils.source.DataTypes.ItemData.ItemType.DeckCosmeticSymbol:
        case SharedLogicUtils.source.DataTypes.ItemData.ItemType.DeckCosmeticBoxArt:
        case SharedLogicUtils.source.DataTypes.ItemData.ItemType.DeckCosmeticBoxTrim:
            // A clientId of "emblem01" loads "emblem01-t" unless loadFullImage is set.
            assetName = this.loadFullImage ? itemData.clientId : itemData.clientId + "-t";
            StartLoad(this.assetName);
            break;
        default:
            // Other item types fail without any load; only onLoadCompleteCallback hears of it.
            OnLoadFailure(itemData.clientId);
            break;
        }
    }

    protected override IEnumerator OnLoadComplete(string loadedBundleName)
    {
        // Load the texture at maximum size
        AssetBundleManager.AssetRequest<Texture2D> imageAsset = new AssetBundleManager.AssetRequest<Texture2D>
        {
            bundleName = loadedBundleName,
            assetName = this.assetName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(imageAsset);

        if(imageAsset.error == AssetBundleManager.Error.NONE)
        {
            // The rect covers the whole texture; Vector3.zero converts to a bottom-left pivot.
            var sprite = Sprite.Create(imageAsset.asset, new Rect(0, 0, imageAsset.asset.width, imageAsset.asset.height), Vector3.zero);

            if( this.cosmeticImage != null ) {
                this.cosmeticImage.sprite = sprite;
            }

            if( this.cosmeticSprite != null ) {
                this.cosmeticSprite.sprite = sprite;
            }
        }
        else
        {
            // Reported only through onLoadCompleteCallback; existing sprites are kept.
            this.OnLoadFailure(loadedBundleName);
            yield break;
        }

        this.onLoadCompleteCallback?.Invoke(true);

    }

    protected override void OnLoadFailure(string failedLoadedBundleName) {
        onLoadCompleteCallback?.Invoke(false);
    }

    protected override void CleanUpGraphic(string unloadedBundleName) {
        if (cosmeticImage != null) {
            cosmeticImage.sprite = null;
        }
        if (cosmeticSprite != null) {
            cosmeticSprite.sprite = null;
        }
    }
}

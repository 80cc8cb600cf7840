/*
 * Loads item thumbnails from asset bundles, turning an item's type and quantity into a bundle name
 * before handing it to the base loader. Load(ItemData) records itemType first, and both the string
 * overload and OnLoadComplete branch on that field, so it must be set before a string load.
 * Boosters in Multi mode and currencies pick an image by quantity tier. Cards are resolved through
 * the card database, then finished by decoding their texture in OnLoadComplete.
 */
using System;

using UnityEngine;

using SharedLogicUtils.source.DataTypes;

public class ItemGraphicsLoader : ThumbnailAssetBundleLoader {
    public enum VisualMode {
        Single,
        Multi
    }

    public ItemData.ItemType itemType;
    public VisualMode visualMode = default;

    /// <summary>
    /// Ascending upper bounds, one per tier. GetTier maps an amount to 1 through Length + 1, or to
    /// 0 for the empty trader list.
    /// </summary>
    private readonly int[] SoftCurrencyTiers = { 1000 };
    private readonly int[] HardCurrencyTiers = { 1000, 2000, 4000, 10000 };
    private readonly int[] TraderCurrencyTiers = { };
    private readonly int[] BoosterStackTiers = { 25, 40, 55, 75 };

    /// <summary>
    /// Quantity used to pick the Multi booster stack tier; the ItemData's own values are not read
    /// for that.
    /// </summary>
    [HideInInspector]
    public int manualQuantity = 0;

    [HideInInspector]
    public ItemSetGraphicsLoader controller;

    public static bool IsValidItem(ItemData itemData) {
        return itemData.itemType == ItemData.ItemType.VanguardCard ||
            itemData.itemType == ItemData.ItemType.Booster ||
            itemData.itemType == ItemData.ItemType.DeckBox ||
            itemData.itemType == ItemData.ItemType.Coin ||
            itemData.itemType == ItemData.ItemType.Sleeve ||
            itemData.itemType == ItemData.ItemType.PlaymatItem ||
            itemData.itemType == ItemData.ItemType.SoftCurrency ||
            itemData.itemType == ItemData.ItemType.HardCurrency ||
            itemData.itemType == ItemData.ItemType.TraderCurrency ||
            itemData.itemType == ItemData.ItemType.DigitalItem ||
            itemData.itemType == ItemData.ItemType.Cutscene;
    }

    public override void Load(ItemData itemData, Action<bool> onComplete = null) {
        itemType = itemData.itemType;

        // Booster stacks call base.Load directly, so the string overload's id split and language
        // suffix are not applied. A manualQuantity of 30 gives tier 2 and asset
        // "boosterstacks-multi-2".
        if( itemType == ItemData.ItemType.Booster && visualMode == VisualMode.Multi ) {
            int tier = GetTier(BoosterStackTiers, manualQuantity);
            string assetId = string.Format("boosterstacks-multi-{0}", tier);
            base.Load(assetId, onComplete);
            return;
        }

        if(ItemSetGraphicsLoader.ItemTypeEquals(ItemSetGraphicsLoader.ItemType.CURRENCY, itemType)) {
            LoadCurrency(itemData, onComplete);
            return;
        }

        Load(itemData.clientId, onComplete);
    }

    public override void Load(string assetId, Action<bool> onComplete = null) {
        // Recomputed on every string load, so the flag follows whatever itemType currently holds.
        useUnderscoreThumbnailSeparator = itemType == ItemData.ItemType.VanguardCard;

        if( itemType == ItemData.ItemType.Booster) {
            // Keeps the text before the first underscore and appends the language tag, so
            // "pack_en" becomes "pack-" followed by the tag.
            var split = assetId.Split(new char[] { '_' })[0];
            base.Load(AddLanguage(split), onComplete);
        } else if(itemType == ItemData.ItemType.VanguardCard) {
			// Without a card database the card id cannot be resolved, so the load fails at once.
			if (ManagerSingleton<CardDatabaseManager>.instance == null) {
				OnLoadFailure(assetId);
				return;
			}
			var card = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(assetId);
			if (card != null) {
				base.Load(card.GetImageAssetBundleName(), onComplete);
            } else {
                OnLoadFailure(assetId);
            }
        }else if(itemType == ItemData.ItemType.DigitalItem) {
			base.Load(AddLanguage(assetId), onComplete);            
        }else {
            base.Load(assetId, onComplete);
        }
    }

    private void LoadCurrency(ItemData itemData, Action<bool> onComplete = null) {
        string assetName = "";

        int[] tierList;

        switch (itemData.itemType) {
            case ItemData.ItemType.SoftCurrency:
                assetName += "SoftCurrency-";
                tierList = SoftCurrencyTiers;
                break;
            case ItemData.ItemType.HardCurrency:
                assetName += "HardCurrency-";
                tierList = HardCurrencyTiers;
                break;
            case ItemData.ItemType.TraderCurrency:
                assetName += "TraderCurrency-";
                tierList = TraderCurrencyTiers;
                break;
            default:
                return;
        }

        assetName += (visualMode == VisualMode.Single) ? "Single-" : "Multi-";

        int imageTier = GetTier(tierList, itemData.amount);

        // Only Single-mode hard currency above the top threshold switches the owning set loader to
        // Fill scaling; for example, 12000 gives tier 5.
        if(visualMode == VisualMode.Single && itemType == ItemData.ItemType.HardCurrency 
            && imageTier > HardCurrencyTiers.Length && controller != null) {
                controller.scaleMode = ItemSetGraphicsLoader.ScaleMode.Fill;
        }

        assetName += imageTier.ToString();

        loadFullImage = true;

        // Hard currency in Single mode with amount 1500 becomes "hardcurrency-single-2". That name
        // has no special branch in the string overload, so it goes straight to the base loader.
        Load(assetName.ToLower(), onComplete);
    }

    /// <summary>
    /// Returns the 1-based index of the first threshold that amount does not exceed, or Length + 1
    /// when it exceeds them all. With {1000, 2000, 4000, 10000}, 1000 gives 1, 1500 gives 2 and
    /// 20000 gives 5. An empty list gives 0.
    /// </summary>
    private int GetTier(int[] tierList, int amount) {
        int tier = 0;

        for(int i = 0; i < tierList.Length; i++) {
            if(amount <= tierList[i]) {
                tier = i + 1;
                break;
            } else {
                tier = i + 2;
            }
        }

        return tier;
    }

    protected override System.Collections.IEnumerator OnLoadComplete(string loadedAssetName) {
        // Card bundles are decoded into a texture here. The callback receives true only when a
        // texture came back; otherwise OnLoadFailure runs.
        if(itemType == ItemData.ItemType.VanguardCard) {
            _CoreUtils.Ref<UnityEngine.Texture2D> textureRef = new _CoreUtils.Ref<UnityEngine.Texture2D>(null);

            yield return CardUIGraphicLoader.LoadCardGraphicFromAsset(loadedAssetName.ToLower(), textureRef);

            if(textureRef.Value != null) {
                SetTexture(textureRef.Value);
                if (onLoadCompleteCallback != null) {
                    onLoadCompleteCallback(true);
                }
            } else {
                OnLoadFailure(loadedAssetName);
            }
        } else {
            yield return base.OnLoadComplete(loadedAssetName);
        }
    }

    //strip the _en or _fr from the clientId
    private string StripLanguage(string clientId) {
        // An id without an underscore is returned as is, not lowercased. Otherwise everything from
        // the last underscore on is dropped.
        if(clientId.IndexOf('_') < 0) {
            return clientId;
        }

        return clientId.Substring(0, clientId.LastIndexOf('_')).ToLower();
    }

    //refresh the _en / _fr
    private string AddLanguage(string clientId) {
        // The tag comes from the "asset_manifest" substitution setting and is joined to the id
        // with a hyphen.
        string langTag = LANNOLIX.Localization.LocalizationManager.Instance.localizationSettings.GetSubstitutionLanguageTag("asset_manifest");

        return clientId + "-" + langTag;
    }

    /// <summary>
    /// Does nothing here; subclasses may override it.
    /// </summary>
    public virtual void Unload() {
    }
}

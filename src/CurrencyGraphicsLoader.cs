/*
 * Picks one currency icon from an ItemCost, a string map or an item type, and loads it through the
 * base resource loader using the "Products/Currency/CurrencyIcon_" filePath prefix plus a short
 * image name. Every overload narrows its input to a CurrencyType and ends in the CurrencyType
 * overload. That overload maps the type to an image name, loads it, and hides the image when the
 * load fails. Each returns true only when an icon was loaded.
 */
using System;
using System.Collections.Generic;

using SharedLogicUtils.source.DataTypes;

public class CurrencyGraphicsLoader : ResourceImageLoader {
	protected override string filePath { 
		get { return "Products/Currency/CurrencyIcon_"; } 
	}
    
    /// <summary>
    /// Only the first non-empty field is tried, in the order iap, soft, hard, trade. If that icon
    /// fails to load, the method returns false and does not try the others. A cost with soft 50 and
    /// hard 10 yields the soft icon.
    /// </summary>
    public bool LoadCurrencyGraphic(ItemCost currency) {
        // Set current currency graphic
        if (!String.IsNullOrEmpty(currency.iap) ) {
            if ( LoadCurrencyGraphic(CurrencyType.Iap) ) {
                return true;
            }
        }
        else if ( currency.soft > 0 ) {
            if ( LoadCurrencyGraphic(CurrencyType.Soft) ) {
                return true;
            }
        }
        else if ( currency.hard > 0 ) {
            if ( LoadCurrencyGraphic(CurrencyType.Hard) ) {
                return true;
            }
        }
        else if ( currency.trade > 0 ) {
            if ( LoadCurrencyGraphic(CurrencyType.Trader) ) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks the entries in dictionary order and stops at the first one that meets every condition:
    /// its key names a currency other than ANY, its value parses to a positive int, and its icon
    /// loads. A key that does not parse leaves the enum's default value in currencyType.
    /// </summary>
    public bool LoadCurrencyGraphic(Dictionary<string, string> currency){
        foreach (var item in currency) {
            CurrencyType currencyType;
            Enum.TryParse(item.Key, out currencyType);
            if (currencyType != CurrencyType.ANY) {
                int amount = 0;
                if (!String.IsNullOrEmpty(item.Value) && int.TryParse(item.Value, out amount) && amount > 0 && LoadCurrencyGraphic(currencyType)) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Maps the three currency item types to their CurrencyType. Any other item type returns false
    /// without touching the image.
    /// </summary>
    public bool LoadCurrencyGraphic(ItemData.ItemType currencyType) {
        switch (currencyType) {
            case ItemData.ItemType.SoftCurrency:
                return LoadCurrencyGraphic(CurrencyType.Soft);   
            case ItemData.ItemType.HardCurrency:
                return LoadCurrencyGraphic(CurrencyType.Hard);
            case ItemData.ItemType.TraderCurrency:
                return LoadCurrencyGraphic(CurrencyType.Trader);

            default:
                return false;
        }
    }

    public bool LoadCurrencyGraphic(CurrencyType currency) {
        string imageName;

        bool getImageName = GetImageNameForCurrencyType(currency, out imageName);

        // Types without an image name, such as ANY, return here without changing the image's
        // visibility.
        if (!getImageName) {
            return false;
        }

        bool success = Load(imageName);

        // Hide the Image if we failed
        image.enabled = success;

        return success;
    }

    /// <summary>
    /// Returns false when the type has no short name, so the caller skips loading.
    /// </summary>
    private bool GetImageNameForCurrencyType(CurrencyType currencyType, out string imageName) {
        imageName = String.Empty;

        switch (currencyType) {
            case CurrencyType.Soft:
                imageName = "sc";
                break;
            case CurrencyType.Hard:
                imageName = "hc";
                break;
            case CurrencyType.Trader:
                imageName = "tc";
                break;
            case CurrencyType.Iap:
                imageName = "iap";
                break;
            default: break;
        };

        return !String.IsNullOrEmpty(imageName);
    }
}

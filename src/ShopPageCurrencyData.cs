/*
 * Shop page data asset for the currency page. Its soft and hard currency collections are returned
 * in that order by allCollections, and its page key is "currency".
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopPage_Currency", menuName = "Shop Page Data/Shop Page Currency",order = 1)]
public class ShopPageCurrencyData : ShopPageData
{
    public override ShopProductCollectionData[] allCollections
    {
        get
        {
            return new ShopProductCollectionData[] { SoftCurrencyItems, HardCurrencyItems };
        }
    }

    public ShopProductCollectionData SoftCurrencyItems;
    public ShopProductCollectionData HardCurrencyItems;

    public const string PageTypeKey = "currency";
    public override string pageTypeKey => PageTypeKey;
}

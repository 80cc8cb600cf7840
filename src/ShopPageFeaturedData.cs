/*
 * Shop page data for the featured page. Its challenge pass, featured and specials collections are
 * returned by allCollections in that order, and its page key is "featured".
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopPage_Featured", menuName = "Shop Page Data/Shop Page Featured", order = 1)]
public class ShopPageFeaturedData : ShopPageData
{
    public override ShopProductCollectionData[] allCollections
    {
        get
        {
            return new ShopProductCollectionData[] { challengePass, featuredCollection, specialsCollection };
        }
    }

    public ShopProductCollectionData challengePass;
    public ShopProductCollectionData featuredCollection;
    public ShopProductCollectionData specialsCollection;

    public const string PageTypeKey = "featured";
    public override string pageTypeKey => PageTypeKey;
}

/*
 * Shop page data asset for the bundles page. It holds four product collections, exposes them in a
 * fixed order through allCollections, and uses the page key "bundles".
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopPage_Bundles", menuName = "Shop Page Data/Shop Page Bundles",order = 1)]
public class ShopPageBundlesData : ShopPageData
{
    public override ShopProductCollectionData[] allCollections
    {
        get
        {
            // Builds a new array on every access, so it reflects the fields as they are at that
            // moment.
            return new ShopProductCollectionData[] { allProductsCollection, popularBundlesCollection, newArrivalsCollection, leavingSoonCollection };
        }
    }

    public ShopProductCollectionData allProductsCollection;
    public ShopProductCollectionData popularBundlesCollection;
    public ShopProductCollectionData newArrivalsCollection;
    public ShopProductCollectionData leavingSoonCollection;

    public const string PageTypeKey = "bundles";
    public override string pageTypeKey => PageTypeKey;
}

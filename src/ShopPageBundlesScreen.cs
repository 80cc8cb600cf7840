/*
 * Sets up the bundles page of the shop. Initialize must run first: it casts the page data to
 * ShopPageBundlesData (any other type throws), gives the shared bundles overlay the full product
 * list for its view-all display, and fills the popular, latest and leaving collections. The
 * lookups then map a section or product-type enum value to one of those three collections and
 * return null for any other value. OnClickViewAll only activates the overlay prepared in
 * Initialize.
 */
using LANNOLIX.DateValue;
using UnityEngine;

public class ShopPageBundlesScreen : ShopPageSubScreen
{
    private ShopPageBundlesData bundlesData;

    [Header("References")]
    [SerializeField] private ShopProductCollection popularCollection;
    [SerializeField] private ShopProductCollection latestCollection;
    [SerializeField] private ShopProductCollection leavingCollection;

    protected override ShopProductCollection[] allCollections
    {
        get
        {
            // Builds a new array on every access, always in popular, latest, leaving order.
            return new ShopProductCollection[] { popularCollection, latestCollection, leavingCollection };
        }
    }

    public override void Initialize(HUBShopScreenController controller, ShopPageData data)
    {
        base.Initialize(controller, data);
        bundlesData = (ShopPageBundlesData)data;

        // Initialize the bundles overlay, which has special logic because view all.
        OverlayManager overlayManager = ManagerSingleton<OverlayManager>.instance;
        overlayManager.bundlesOverlay.Init(bundlesData.allProductsCollection.productDisplays);

        CreateCollection(popularCollection, bundlesData.popularBundlesCollection);
        CreateCollection(latestCollection, bundlesData.newArrivalsCollection);
        CreateCollection(leavingCollection, bundlesData.leavingSoonCollection);
    }

    /// <summary>
    /// The id is looked up only inside the collection for the given section, so the same id held by
    /// another collection is not found.
    /// </summary>
    public ShopProductController GetProduct(string id, ShopScreenButtonController.ShopScreenElement section)
    {
        switch(section)
        {
            case ShopScreenButtonController.ShopScreenElement.PopularProduct: return popularCollection.GetProduct(id);
            case ShopScreenButtonController.ShopScreenElement.LatestProduct: return latestCollection.GetProduct(id);
            case ShopScreenButtonController.ShopScreenElement.LeavingProduct: return leavingCollection.GetProduct(id);
        }
        return null;
    }

    public ShopProductCollection GetCollection(FTUEShopProduct.ProductType productType)
    {
        switch (productType)
        {
            case FTUEShopProduct.ProductType.PopularProduct: return popularCollection;
            case FTUEShopProduct.ProductType.LatestProduct: return latestCollection;
            case FTUEShopProduct.ProductType.LeavingProduct: return leavingCollection;
        }
        return null;
    }

    public void OnClickViewAll()
    {
        OverlayManager overlayManager = ManagerSingleton<OverlayManager>.instance;
        overlayManager.bundlesOverlay.Activate();
    }
}

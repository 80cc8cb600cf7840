/*
 * Currency shop sub-screen that binds two collection views, placed in the scene, to the soft and
 * hard currency data of a ShopPageCurrencyData page. Callers can look up either view, or a product
 * inside one, by button section or by product type.
 */
using UnityEngine;

public class ShopPageCurrencyScreen : ShopPageSubScreen
{
    ShopPageCurrencyData currencyData;
#pragma warning disable // Inspector-assigned
    [Header("References")]
    [SerializeField]
    ShopProductCollection softCurrencyCollection;
    [SerializeField]
    ShopProductCollection hardCurrencyCollection;
#pragma warning restore

    protected override ShopProductCollection[] allCollections
    {
        get
        {
            return new ShopProductCollection[] { softCurrencyCollection, hardCurrencyCollection };
        }
    }


    public override void Initialize(HUBShopScreenController controller, ShopPageData genericData)
    {
        base.Initialize(controller, genericData);

        // Throws InvalidCastException if given any other page data type.
        currencyData = (ShopPageCurrencyData)genericData;

        // The views already exist in the scene, so they are initialized in place with the page
        // colour instead of being instantiated.
        softCurrencyCollection.Initialize(genericData.color, currencyData.SoftCurrencyItems, "");
        hardCurrencyCollection.Initialize(genericData.color, currencyData.HardCurrencyItems, "");
    }

    public ShopProductController GetProduct(string id, ShopScreenButtonController.ShopScreenElement section)
    {
        switch (section)
        {
            case ShopScreenButtonController.ShopScreenElement.SoftCurrencyProduct:
                return softCurrencyCollection.GetProduct(id);

            case ShopScreenButtonController.ShopScreenElement.HardCurrencyProduct:
                return hardCurrencyCollection.GetProduct(id);

            // Any section other than the two currency sections yields null, so callers must handle
            // a missing product.
            default:
                return null;
        }
    }

    public ShopProductCollection GetCollection(FTUEShopProduct.ProductType productType)
    {
        switch (productType)
        {
            case FTUEShopProduct.ProductType.SoftCurrencyProduct:
                return softCurrencyCollection;

            case FTUEShopProduct.ProductType.HardCurrencyProduct:
                return hardCurrencyCollection;

            default:
                // Product types other than the two currency types have no collection here.
                return null;
        }
    }
}

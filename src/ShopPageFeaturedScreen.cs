/*
 * Featured shop sub-screen that fills three collection views, placed in the scene, from
 * ShopPageFeaturedData. It hides the challenge pass view while the expansion challenge server data
 * reports the pass as active. That visibility check runs on every activation and on each server
 * update, through a handler subscribed in Initialize.
 */
using UnityEngine;

public class ShopPageFeaturedScreen : ShopPageSubScreen
{
    ShopPageFeaturedData featuredData;

#pragma warning disable // Inspector-assigned
    [Header("Featured Collections")]
    [SerializeField]
    ShopProductCollection challengePassCollection;
    [SerializeField]
    ShopProductCollection featuredCollection;
    [SerializeField]
    ShopProductCollection specialsCollection;
#pragma warning restore

    protected override ShopProductCollection[] allCollections
    {
        get
        {
            return new ShopProductCollection[] { challengePassCollection, featuredCollection, specialsCollection };
        }
    }


    public override void Initialize(HUBShopScreenController controller, ShopPageData data)
    {
        base.Initialize(controller, data);

        // Throws InvalidCastException if the page data is of another type.
        featuredData = (ShopPageFeaturedData)data;

        CreateCollection(challengePassCollection, featuredData.challengePass);
        CreateCollection(featuredCollection, featuredData.featuredCollection);
        CreateCollection(specialsCollection, featuredData.specialsCollection);

        // Subscribes once per Initialize call, so the pass visibility follows server updates even
        // while the page stays open.
        ManagerSingleton<RainierManager>.instance._mainMenuController.expansionChallengeScreen.serverData.onServerUpdate += RefreshExpansionData;
    }

    public override void OnActivated()
    {
        base.OnActivated();

        RefreshExpansionData();
    }

    /// <summary>
    /// The parameter is ignored and the state is always read fresh from the expansion challenge
    /// screen. The default value lets OnActivated call this method with no argument.
    /// </summary>
    private void RefreshExpansionData(ExpansionChallengeServerData serverData = null)
    {
        // The pass view is visible only while challengePassActive is false.
        challengePassCollection.gameObject.SetActive(!ManagerSingleton<RainierManager>.instance._mainMenuController.expansionChallengeScreen.serverData.challengePassActive);
    }

    public ShopProductController GetProduct(string id, ShopScreenButtonController.ShopScreenElement section)
    {
        switch (section)
        {
            case ShopScreenButtonController.ShopScreenElement.ChallengePassProduct:
                return challengePassCollection.GetProduct(id);

            case ShopScreenButtonController.ShopScreenElement.FeaturedProduct:
                return featuredCollection.GetProduct(id);

            case ShopScreenButtonController.ShopScreenElement.SpecialsProduct:
                return specialsCollection.GetProduct(id);

            // Sections this page does not own return null.
            default:
                return null;
        }
    }

    public ShopProductCollection GetCollection(FTUEShopProduct.ProductType productType)
    {
        switch (productType)
        {
            case FTUEShopProduct.ProductType.ChallengePassProduct:
                return challengePassCollection;
            case FTUEShopProduct.ProductType.FeaturedProduct:
                return featuredCollection;
            case FTUEShopProduct.ProductType.SpecialsProduct:
                return specialsCollection;
            // Product types this page does not own have no collection here.
            default:
                return null;
        }
    }
}

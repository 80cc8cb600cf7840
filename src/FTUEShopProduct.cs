/*
 * On entering the state, asks the shop screen controller for the collection matching productType;
 * when one exists, creates an FTUE product from itemSetID in it, registers it with FTUEManager and
 * resizes its holder. The state advances whether or not a collection was found.
 */
using UnityEngine;


public class FTUEShopProduct : RainierStateMachineBehaviour {
    /// <summary>
    /// Stored by number in assets, so reordering members changes which collection existing assets
    /// pick.
    /// </summary>
    public enum ProductType {
        PopularProduct,
        LatestProduct,
        LeavingProduct,
        DecksProduct,
        BoosterProduct,
        ChallengePassProduct,
        FeaturedProduct,
        SpecialsProduct,
        SoftCurrencyProduct,
        HardCurrencyProduct
    }

    [SerializeField]
    private string itemSetID;
    [SerializeField]
    private ProductType productType;

    protected override void EnterState() {
        ShopProductCollection collection = ManagerSingleton<RainierManager>.instance._mainMenuController.shopScreenController.GetCollection(productType);
        if (collection != null) {
            collection.CreateFtueProduct(itemSetID);
            ManagerSingleton<FTUEManager>.instance.SetFTUEProductCollectionHolder(collection);
            ManagerSingleton<RainierManager>.instance._mainMenuController.shopScreenController.ResizeCollectionHolder(productType);
        }

        NextState();
    }
}

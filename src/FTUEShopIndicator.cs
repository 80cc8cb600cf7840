/*
 * Indicator for the shop screen that maps the chosen element to drawer, transition, yield-focus
 * and page-drag flags, and supplies a string naming which tab, product or expansion is meant.
 * GetElementPos sets the flags and returns the element as its integer position; GetAlt picks the
 * matching inspector string. The inspector shows tabID, itemName or expansion only for the
 * elements that read them.
 */
using SharedLogicUtils.source.DataTypes;
using UnityEngine;


public class FTUEShopIndicator : RainierScreenIndicator {
    [SerializeField]
    ShopScreenButtonController.ShopScreenElement element;
    [DrawIf("element", ShopScreenButtonController.ShopScreenElement.Tab)]
    [SerializeField]
    private string tabID;
    /// <summary>
    /// These ten elements must match IsProduct, or GetAlt returns itemName for an element whose
    /// field is hidden, or ignores one whose field is shown.
    /// </summary>
    [DrawIf("element",
        ShopScreenButtonController.ShopScreenElement.BoosterProduct,
        ShopScreenButtonController.ShopScreenElement.DecksProduct,
        ShopScreenButtonController.ShopScreenElement.PopularProduct,
        ShopScreenButtonController.ShopScreenElement.FeaturedProduct,
        ShopScreenButtonController.ShopScreenElement.LatestProduct,
        ShopScreenButtonController.ShopScreenElement.LeavingProduct,
        ShopScreenButtonController.ShopScreenElement.SpecialsProduct,
        ShopScreenButtonController.ShopScreenElement.ChallengePassProduct,
        ShopScreenButtonController.ShopScreenElement.HardCurrencyProduct,
        ShopScreenButtonController.ShopScreenElement.SoftCurrencyProduct
        )]
    [SerializeField]
    private string itemName = "";
    [DrawIf("element", ShopScreenButtonController.ShopScreenElement.ExpansionChoice)]
    [SerializeField]
    private string expansion = "";

    public FTUEShopIndicator() {
        screenType = ScreenType.Shop;
    }

    protected override int GetElementPos() {
        // Both expansion elements need the shop screen's drawer attached.
        if (element == ShopScreenButtonController.ShopScreenElement.ExpansionDrawer || element == ShopScreenButtonController.ShopScreenElement.ExpansionChoice) {
            SetDrawer(ManagerSingleton<RainierManager>.instance._mainMenuController.shopScreenButtonController.GetDrawer());
        }

        SetTransition(IsTransition());
        // Yield focus goes to every product element, CloseError and ExpansionChoice.
        SetYieldFocus(IsProduct()
                      || element == ShopScreenButtonController.ShopScreenElement.CloseError
                      || element == ShopScreenButtonController.ShopScreenElement.ExpansionChoice);
        // Only Tab allows page dragging.
        SetPageDrag(IsPageDrag());

        return (int)element;
    }

    /// <summary>
    /// For example, FeaturedProduct returns itemName, Tab returns tabID, and Back returns an empty
    /// string.
    /// </summary>
    protected override string GetAlt() {
        if (IsProduct()) {
            return itemName;
        } else if (element == ShopScreenButtonController.ShopScreenElement.ExpansionChoice) {
            return expansion;
        } else if (element == ShopScreenButtonController.ShopScreenElement.Tab) {
            return tabID;
        } else {
            return "";
        }
    }

    /// <summary>
    /// Back, Home, CloseError, ConfirmPurchase and ClosePurchase mark a transition; CloseError also
    /// yields focus.
    /// </summary>
    bool IsTransition() {
        return element == ShopScreenButtonController.ShopScreenElement.Back || element == ShopScreenButtonController.ShopScreenElement.Home || element == ShopScreenButtonController.ShopScreenElement.CloseError
               || element == ShopScreenButtonController.ShopScreenElement.ConfirmPurchase || element == ShopScreenButtonController.ShopScreenElement.ClosePurchase;
    }

    bool IsPageDrag() {
        return element == ShopScreenButtonController.ShopScreenElement.Tab;
    }

    bool IsProduct() {
        return element == ShopScreenButtonController.ShopScreenElement.BoosterProduct
               || element == ShopScreenButtonController.ShopScreenElement.DecksProduct
               || element == ShopScreenButtonController.ShopScreenElement.PopularProduct
               || element == ShopScreenButtonController.ShopScreenElement.FeaturedProduct
               || element == ShopScreenButtonController.ShopScreenElement.LatestProduct
               || element == ShopScreenButtonController.ShopScreenElement.LeavingProduct
               || element == ShopScreenButtonController.ShopScreenElement.SpecialsProduct
               || element == ShopScreenButtonController.ShopScreenElement.ChallengePassProduct
               || element == ShopScreenButtonController.ShopScreenElement.HardCurrencyProduct
               || element == ShopScreenButtonController.ShopScreenElement.SoftCurrencyProduct;
    }
}

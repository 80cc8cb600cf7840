using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial focus targets of the shop screen. Product elements are looked up by id in the shop
/// section they belong to; the other elements are the serialized entries, in enum order.
/// </summary>
public class ShopScreenButtonController : MenuButtonController
{
    public enum ShopScreenElement
    {
        Home,
        Back,
        Tab,
        ExpansionDrawer,
        ExpansionChoice,
        FeaturedProduct,
        BoosterProduct,
        DecksProduct,
        PopularProduct,
        LatestProduct,
        LeavingProduct,
        SpecialsProduct,
        ChallengePassProduct,
        HardCurrencyProduct,
        SoftCurrencyProduct,
        CloseError,
        ConfirmPurchase,
        ClosePurchase,
    }

    /// <summary>The shop's page swipe detection, switched off while a dialogue is shown.</summary>
    public DragDetection DragDetection;

    public ShopScreenButtonController()
    {
        foreach (string name in Enum.GetNames(typeof(ShopScreenElement)))
        {
            elements.Add(new MenuElement(name, null));
        }
    }

    public Button GetDrawer()
    {
        return elements[(int)ShopScreenElement.ExpansionDrawer].element as Button;
    }

    public override void Focus(int elementPos, FTUEGuidanceImage guidanceImage, string id = null, bool focusOnly = false, RainierScreenIndicator indicator = null)
    {
        var section = (ShopScreenElement)elementPos;
        if (!string.IsNullOrEmpty(id) && IsProduct(section))
        {
            var shop = ManagerSingleton<RainierManager>.instance._mainMenuController.shopScreenController;
            ShopProductController product = shop ? shop.GetProduct(id, section) : null;
            Selectable target = product ? product.GetComponentInChildren<Selectable>() : null;
            if (target)
            {
                Focus(target, guidanceImage, focusOnly: focusOnly);
                return;
            }
        }
        base.Focus(elementPos, guidanceImage, id, focusOnly, indicator);
    }

    private static bool IsProduct(ShopScreenElement element)
    {
        return element >= ShopScreenElement.FeaturedProduct && element <= ShopScreenElement.SoftCurrencyProduct;
    }
}

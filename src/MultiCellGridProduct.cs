/*
 * Widens a shop product's content rect so it spans several grid cells when it sits in a
 * MultiCellGridProductCollection. Destroy restores the size that was saved.
 */
using LANNOLIX.UI;
using LANNOLIX.UI.Images;
using UnityEngine;
using UnityEngine.UI;
using ServerProducts = LANNOLIX.UI.ServerData.Products;
using LANNOLIX.Localization;

public class MultiCellGridProduct : ShopProductController
{
    [SerializeField]
    RectTransform contentRect;

    Vector2 originalSize = Vector2.zero;

    protected override void CustomInit(ServerProducts.ProductDisplay productDisplay, ShopProductCollection collection)
    {
        base.CustomInit(productDisplay, collection);

        if (contentRect == null)
        {
            return;
        }

        this.collection = collection;
        var multiCellCollection = collection as MultiCellGridProductCollection;
        if (multiCellCollection != null)
        {
            // Example: gridCellWidth 3, cell width 100, spacing 10 gives buffer 2, so the rect
            // grows by 220.
            var buffer = productDisplay.gridCellWidth - 1;
            // Saved before widening so Destroy can restore it.
            originalSize = contentRect.sizeDelta;
            Vector2 newSize = contentRect.sizeDelta;
            newSize.x += buffer * (multiCellCollection.Grid.cellSize.x + multiCellCollection.Grid.spacing.x);
            contentRect.sizeDelta = newSize;
        }
    }

    public override void Destroy()
    {
        if (contentRect != null)
        {
            contentRect.sizeDelta = originalSize;
        }
        base.Destroy();
    }
}

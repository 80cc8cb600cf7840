/*
 * A scroller cell view whose Unload forwards to its product collection's graphics unload.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class ProductCollectionCellRow : EnhancedScrollerCellView
{
    public ShopProductCollection productCollection;

    public void Unload()
    {
        productCollection.UnloadProductGraphics();
    }
}

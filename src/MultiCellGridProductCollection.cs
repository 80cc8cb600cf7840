/*
 * Adds placeholder cells after each multi-cell product so the grid layout leaves room for the
 * product's widened rect (see MultiCellGridProduct). UnloadProductGraphics destroys the
 * placeholders.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerProducts = LANNOLIX.UI.ServerData.Products;

public class MultiCellGridProductCollection : ShopProductCollection
{
    [Header("Grid References")]
    [SerializeField]
    GameObject emptyCellTemplate;

    [SerializeField]
    GridLayoutGroup grid;

    List<GameObject> emptyCells = new List<GameObject>();

    public GridLayoutGroup Grid { get { return grid; } }

    protected override ShopProductController CreateProduct(ServerProducts.ProductDisplay productDisplay, int productTemplateIndex, Transform productHolder)
    {
        var product = base.CreateProduct(productDisplay, productTemplateIndex, productHolder);
        if (product == null) { return null; }

        // One placeholder per extra cell; a width of 1 or less adds none.
        for (int i = 1; i < productDisplay.gridCellWidth; i++)
        {
            emptyCells.Add(Instantiate(emptyCellTemplate, productHolder));
        }
        return product;
    }

    public override void UnloadProductGraphics()
    {
        base.UnloadProductGraphics();
        foreach (var go in emptyCells)
        {
            Destroy(go);
        }

        // Cleared after destroying so the next load starts with no stale references.
        emptyCells.Clear();
    }
}

using System;
using LANNOLIX.Pools.MemoryPool;
using LANNOLIX.UI.ServerData.Products;
using UnityEngine;

/// <summary>
/// Formatted way of regrouping products being shown to the user on shop pages
/// </summary>
[Serializable]
public class ShopProductCollectionData
{
    /// <summary>
    /// Writing friendly name of the product Collection
    /// </summary>
    public string friendlyName = "Product Collection";

    /// <summary>
    /// Method in which this group of products will be visually spread on the page; eg. Grid, carousel, etc.
    /// </summary>
    public ShopCollectionVisualMode visualMode;
    /// <summary>
    /// Grid_BottomFeature is a Grid whose first element is drawn wider than the rest.
    /// </summary>
    public enum ShopCollectionVisualMode
    {
        /// <summary>
        /// Horinztonal Banner with no scroll but maybe inline caorousel
        /// </summary>
        Banner,

        /// <summary>
        /// Multiple vertical columns
        /// </summary>
        Grid,

        /// <summary>
        /// Multiple horizontal columns and only one vertical item per column.
        /// </summary>
        Vertical,

        /// <summary>
        /// Specific version of Grid, where the first element has a much larger width
        /// </summary>
        Grid_BottomFeature,
    }

    /// <summary>
    /// Key to the locId key used for the titlization, if any, of this category.
    /// </summary>
    public string titleLocID;

    /// <summary>
    /// Key to the locId key of the description for this prduct category, 
    /// </summary>
    public string descriptionLocID;

    /// <summary>
    /// All of the products in this category
    /// </summary>
    public ProductDisplay[] productDisplays = new ProductDisplay[0];
}

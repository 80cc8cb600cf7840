/*
 * Groups shop products into one scrolling list of collections, one per calendar month and year,
 * with the newest month on top. Init must run before activation: it parses each product's
 * fromDate, buckets the products by month and year, sorts each bucket, then orders the buckets.
 * OnActivate makes this object the scroller's data source and reloads the scroller. The scroller
 * then asks for cell counts, sizes and views, and each group becomes one collection cell.
 * Deactivate unloads the visible rows and detaches from the scroller.
 */
using LANNOLIX.UI.ServerData.Products;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using System.Collections.Generic;
using System;

public class BundlesOverlay : OverlayScreenGroup, IEnhancedScrollerDelegate
{
    [Header("References")]
    public EnhancedScroller scrollView;

    [Header("Templates")]
    public ProductCollectionCellRow collectionRowTemplate;

    [Header("Variables")]
    public float titleHeight = 200f;
    public float rowHeight = 400f;
    public int itemsPerRow = 3;

    /// <summary>
    /// The unsorted products as passed to Init; SortProducts reads these.
    /// </summary>
    ProductDisplay[] initialProducts;

    /// <summary>
    /// Month groups, newest first; each entry is one scroller cell, indexed by dataIndex.
    /// </summary>
    List<ProductGroup> productGroups;

    protected override void Start()
    {
        // Hides the overlay at startup; it stays hidden until something calls OnActivate.
        Deactivate();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        // The delegate is set before ReloadData so the reload queries this overlay for counts,
        // sizes and views. The recycle handler is added here and removed in Deactivate, which
        // keeps a single subscription across repeated activations.
        scrollView.Delegate = this;
        scrollView.cellViewWillRecycle += DeinitializeRow;
        scrollView.ReloadData();
    }

    public override void Deactivate()
    {
        // Rows still on screen are unloaded here, while the handler is still subscribed, so every
        // shown row gets Unload before the scroller is detached.
        SmallList<EnhancedScrollerCellView> views = scrollView.ActiveCellViews;
        for (int i = 0; i < views.Count; i++)
        {
            DeinitializeRow(views[i]);
        }
        scrollView.cellViewWillRecycle -= DeinitializeRow;
        scrollView.Delegate = null;

        base.Deactivate();
    }

    /// <summary>
    /// Must be called before OnActivate, because GetNumberOfCells reads the productGroups list that
    /// SortProducts builds.
    /// </summary>
    public void Init(ProductDisplay[] products)
    {
        initialProducts = products;
        SortProducts();
    }

    void SortProducts()
    {
        Dictionary<string, ProductGroup> groups = new Dictionary<string, ProductGroup>();

        foreach (ProductDisplay item in initialProducts)
        {
            DateTime date = GetDate(item);
            // Products that are null or whose fromDate does not parse come back as MinValue and
            // are left out of every group.
            if (date != DateTime.MinValue)
            {
                
                // The key joins month and year, so March of two different years gives two separate
                // groups. Grouping uses the UTC month, so a fromDate near the start of a month can
                // land in the previous month, depending on the local offset.
                string groupID = string.Format("{0} {1}", date.Month, date.Year);
                ProductGroup group;
                List<ProductDisplay> products;
                if (groups.TryGetValue(groupID, out group))
                {
                    products = group.products;
                } else
                {
                    products = new List<ProductDisplay>();
                    // A new group takes the date of the first product that lands in it; its list
                    // is attached just below, before the group is stored.
                    group = new ProductGroup(date, null);
                }

                products.Add(item);
                group.products = products;
                groups[groupID] = group;
            }
        }

        productGroups = new List<ProductGroup>();
        foreach (var kvp in groups)
        {
            kvp.Value.products.Sort(CompareProducts);
            productGroups.Add(kvp.Value);
        }
        // ProductGroup compares by dateTime, so sorting gives oldest first and the reverse puts
        // the newest month at index 0.
        productGroups.Sort();
        productGroups.Reverse();
    }

    DateTime GetDate(ProductDisplay product)
    {
        if (product == null)
        {
            return DateTime.MinValue;
        }

        DateTime date;
        if (DateTime.TryParse(product.fromDate, out date))
        {
            // TryParse reads the string in local time, and the result is converted to UTC before
            // grouping.
            return date.ToUniversalTime();
        } else
        {
            return DateTime.MinValue;
        }
    }

    int CompareProducts(ProductDisplay A, ProductDisplay B)
    {
        // Products with the same itemSet fromDate string are ordered by itemSetId ascending.
        // Otherwise B is passed before A, which reverses the order, so larger fromDate strings
        // come first.
        if (A.itemSet.fromDate == B.itemSet.fromDate)
        {
            return string.Compare(A.itemSet.itemSetId, B.itemSet.itemSetId);
        } else
        {
            return string.Compare(B.itemSet.fromDate, A.itemSet.fromDate);
        }
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return productGroups.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Example: 7 products with itemsPerRow 3 gives CeilToInt(7/3) = 3 rows, so the height is
        // 200 + 400 × 3 = 1400.
        int totalRows = Mathf.CeilToInt((float)productGroups[dataIndex].products.Count / itemsPerRow);
        return titleHeight + (rowHeight * totalRows);
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        var cellView = scroller.GetCellView(collectionRowTemplate) as ProductCollectionCellRow;

        if (cellView == null)
        {
            return null;
        }

        ProductGroup group = productGroups[dataIndex];

        ShopProductCollectionData collection = new ShopProductCollectionData();
        collection.friendlyName = "";
        // The title is the groupId key such as "month_3", and the group's year is passed
        // separately to the collection.
        collection.titleLocID = group.groupId;
        collection.productDisplays = group.products.ToArray();

        cellView.productCollection.Initialize(Color.white, collection, group.dateTime.Year.ToString());
        cellView.productCollection.LoadProductGraphics();

        return cellView;
    }

    void DeinitializeRow(EnhancedScrollerCellView cellView)
    {
        var cast_cellView = cellView as ProductCollectionCellRow;
        cast_cellView.Unload();

    }

    /// <summary>
    /// One month's products. CompareTo orders groups by dateTime alone, and a null group sorts
    /// before any real group.
    /// </summary>
    private class ProductGroup : IComparable<ProductGroup>
    {
        public string groupId
        {
            get
            {
                return string.Format("month_{0}", dateTime.Month);
            }
        }

        public DateTime dateTime;
        public List<ProductDisplay> products;

        public ProductGroup() { }
        public ProductGroup(DateTime dateTime, List<ProductDisplay> products)
        {
            this.dateTime = dateTime;
            this.products = products;
        }

        public int CompareTo(ProductGroup other)
        {
            if (this == other)
            {
                return 0;
            }
            if (other == null)
            {
                return 1;
            }
            return dateTime.CompareTo(other.dateTime);
        }
    }


}

using System;

namespace LANNOLIX.UI.ServerData.Products
{
    /// <summary>
    /// One product shown in a shop collection: the item set it offers and how many grid cells it
    /// spans. Sorting orders products by release date, earliest first.
    /// </summary>
    public class ProductDisplay : IComparable<ProductDisplay>
    {
        public ItemSetReference itemSet;
        public int gridCellWidth = 1;

        public string fromDate => itemSet?.fromDate ?? "";

        public int CompareTo(ProductDisplay other)
        {
            if (other == null)
            {
                return 1;
            }
            bool hasDate = DateTime.TryParse(fromDate, out DateTime date);
            bool otherHasDate = DateTime.TryParse(other.fromDate, out DateTime otherDate);
            if (hasDate && otherHasDate)
            {
                return date.CompareTo(otherDate);
            }
            return hasDate.CompareTo(otherHasDate);
        }
    }
}

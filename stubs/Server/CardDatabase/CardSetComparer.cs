// Stand-in for the card database library: orders card set ids (and card ids "set_number") by set release order.
using System;
using System.Collections.Generic;

namespace CardDatabase.DataAccess.Comparers
{
    public class CardSetComparer : IComparer<string>
    {
        public static List<string> DefaultSetOrder = new List<string>();

        private readonly IList<string> setOrder;

        public CardSetComparer(IList<string> setOrder = null)
        {
            this.setOrder = setOrder ?? DefaultSetOrder;
        }

        public virtual int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            Split(x, out string setX, out string restX);
            Split(y, out string setY, out string restY);
            int bySet = IndexOf(setX).CompareTo(IndexOf(setY));
            if (bySet != 0) return bySet;
            if (int.TryParse(restX, out int nx) && int.TryParse(restY, out int ny) && nx != ny) return nx.CompareTo(ny);
            return string.CompareOrdinal(restX, restY);
        }

        private static void Split(string id, out string set, out string rest)
        {
            int cut = id.IndexOf('_');
            set = cut < 0 ? id : id.Substring(0, cut);
            rest = cut < 0 ? "" : id.Substring(cut + 1);
        }

        private int IndexOf(string set)
        {
            for (int i = 0; i < setOrder.Count; i++)
                if (string.Equals(setOrder[i], set, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new KeyNotFoundException("Unknown card set: " + set);
        }
    }
}

// Replacement for the maker's sorting helpers: sorting a list with a comparison that also receives a caller-given scope.
using System;
using System.Collections.Generic;

namespace LANNOLIX.Sort
{
    public static class ListSortExtensions
    {
        public static void Sort<T, TScope>(this List<T> list, TScope scope, Func<T, T, TScope, int> comparison)
        {
            list.Sort((lhs, rhs) => comparison(lhs, rhs, scope));
        }
    }
}

/*
 * Filter group for enum values that finds a tab by comparing each tab's reported value with
 * CompareTo, and can make the tab holding a given value the default. OverwriteDefaultValue does
 * nothing when no enum tab carries that value.
 */
using System;
using System.Linq;

using LANNOLIX.TimedUtils;

using UnityEngine;

public class GenericEnumFilterGroup<TEnum> : GenericFilterGroup<TEnum> where TEnum : Enum {
    protected override GenericFilterTab<TEnum> FindTabWithValue(TEnum value) {
        return AllTabs.FirstOrDefault(tab => tab.ReportedData.CompareTo(value) == 0) as GenericEnumFilterTab<TEnum>;
    }

    public void OverwriteDefaultValue(TEnum value) {
        var tabWithValue = FindTabWithValue(value);
        if (!tabWithValue) { return; }

        OverwriteDefaultTab(FindTabWithValue(value));
    }
}

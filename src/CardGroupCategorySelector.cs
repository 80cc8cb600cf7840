/*
 * Filter group whose tabs carry CardGroupTabInfo and are matched by tab index, with helpers to
 * fetch a tab by its position and to attach every group tab's toggle to one toggle group.
 */
using System.Linq;

public class CardGroupCategorySelector : GenericFilterGroup<CardGroupTabInfo>
{
    /// <summary>
    /// Matches only on TabIndex, so the player and card list of val are ignored and two infos with
    /// the same index find the same tab; returns null when no tab has that index.
    /// </summary>
    protected override GenericFilterTab<CardGroupTabInfo> FindTabWithValue(CardGroupTabInfo val)
    {
        foreach (GenericFilterTab<CardGroupTabInfo> tab in AllTabs)
        {
            if (tab.ReportedData.TabIndex == val.TabIndex)
                return tab;
        }
        return null;
    }

    public CardGroupCategoryTab GetGroupTabAtIndex(int index)
    {
        // ElementAt throws when index is outside AllTabs, and the as-cast gives null when the tab
        // at that position is not a CardGroupCategoryTab.
        var tab = AllTabs.ElementAt(index);
        return tab as CardGroupCategoryTab;
    }

    public void AssignToggleGroupToTabs(ImprovedToggleGroup group)
    {
        foreach (var tab in AllTabs.OfType<CardGroupCategoryTab>())
        {
            tab.LinkToggleToToggleGroup(group);
        }
    }
}

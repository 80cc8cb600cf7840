/*
 * Category filter over PageDragTab tabs that keeps a selection marker on the chosen tab and shows
 * card counts per category.
 */
using SharedSDKUtils;
using System.Collections.Generic;
using UnityEngine;
using Category = CardCategory;

public class FilterCategorySelector : BasicCategorySelector
{
    [SerializeField] private TabSelectionMarker selectionMarker;
    protected override void Awake()
    {
        base.Awake();
        // Snaps instead of animating, so the marker starts on the default tab.
        selectionMarker.SnapMarkerToTarget(DefaultTab.GetComponent<PageDragTab>());
    }

    public override void BroadcastReportedSelectionData(Category selectedOption)
    {
        base.BroadcastReportedSelectionData(selectedOption);
        var userCategory = FindTabWithValue(selectedOption);
        // Every tab's toggle is set without raising events, on only for the selected tab.
        foreach (var tab in AllTabs) tab.gameObject.GetComponent<PageDragTab>().SetSilentToggle(tab == userCategory);
        // Moves the marker toward the chosen tab, unlike the snap used at start and on reset.
        selectionMarker.MoveMarkerToTarget(userCategory.GetComponent<ISelectionMarkerTargetProvider>());
    }

    public void RefreshCategoryCounts(List<Card3D> cards)
    {
        // Each card adds one to the slot of its category cast to int and one to slot 3, e.g. two
        // cards of category 1 give {0,2,0,2}.
        int[] counts = new int[4];
        foreach (var card in cards) {
            counts[(int)card.Category]++;
            counts[3]++;
        }
        SetCountsForCategories(counts);
    }

    protected override void CustomResetToDefault(GenericFilterTab<Category> defaultTab, bool invokeCallback)
    {
        base.CustomResetToDefault(defaultTab, invokeCallback);
        selectionMarker.SnapMarkerToTarget(defaultTab.GetComponent<ISelectionMarkerTargetProvider>());
    }
}

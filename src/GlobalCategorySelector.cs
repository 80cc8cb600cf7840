/*
 * Category selector that prepares sorting overlays and counts deck card quantities per category.
 */
using CardDatabase.DataAccess;
using System.Collections.Generic;
using UnityEngine;
using Category = CardCategory;

public class GlobalCategorySelector : BasicCategorySelector
{
    [SerializeField] private SortingFilterOverlay setupOverlay;
    [SerializeField] private SortingFilterOverlay setupLandscapeFilterOverlay;
    [SerializeField] private SortingFilterOverlay setupLandscapeSortingOverlay;

    protected override void Awake()
    {
        base.Awake();

        // Only the landscape sorting overlay is set up here; any of the three overlays may be
        // unassigned.
        if (setupLandscapeSortingOverlay)
        {
            setupLandscapeSortingOverlay.Setup();
        }
    }

    public void SetDefaultSorting()
    {
        if (setupOverlay)
            setupOverlay.SetDefaultSorting();

        if (setupLandscapeSortingOverlay)
            setupLandscapeSortingOverlay.SetDefaultSorting();
    }

    public void RefreshCategoryCounts(IEnumerable<ArchetypeDBCards> deckData)
    {
        // Each card adds its deck quantity to its category slot and to the total, e.g. quantities
        // 2 and 1 in categories 0 and 1 give slots 2 and 1 and a total of 3.
        int[] counts = new int[4];
        int totalQuantity = 0;
        foreach (var item in deckData) {
            foreach (var card in item.Cards) {
                int quantity = item.DeckQuantityForCard(card);
                counts[(int)card.GetCardCategory()] += quantity;
                totalQuantity += quantity;
            }
        }

        // Set after the loop, so it replaces anything the loop put in the All slot.
        counts[(int)Category.All] = totalQuantity;
        SetCountsForCategories(counts);
    }
}

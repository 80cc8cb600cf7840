/*
 * Collection search bar that clears its search whenever the card category changes, expands the
 * collection panel when opened, and resets the header to the card library title when cleared.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class CollectionSearchEntryField : ExpandableSearchBar
{
    [SerializeField] private AutomaticVerticalExpander collectionPanelExpander = null;
    [SerializeField] private LocText collectionHeaderTitle = null;
    [SerializeField] private GlobalCategorySelector categorySelector = null;

    private void Awake()
    {
        // Registered in Awake, so categorySelector must be assigned before this object wakes.
        categorySelector.AddCategoryChangedCallback(ClearSearchCallback);
    }

    protected override void OnOpen()
    {
        if (collectionPanelExpander)
        {
            collectionPanelExpander.AutoExpand();
        }
    }

    protected override void OnClear()
    {
        collectionHeaderTitle.SetTextByID("deck_card_library");
    }

    private void ClearSearchCallback(CardCategory option)
    {
        ClearSearch();
    }
}

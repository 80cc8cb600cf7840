using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;

/// <summary>
/// Card view settings page for card filtering
/// </summary>
public class FilterSettingsPage : CardViewSettingsPage
{
    /// <summary>
    /// The button to clear filters
    /// </summary>
    [SerializeField]
    private AnimatedSetActive collectionClearFilterButton;

    /// <summary>
    /// A helper for animated scroll rect elements that aren't just scroll rects
    /// </summary>
    [SerializeField]
    private ScrollRectNormalizedPositionHelper scrollRectHelper;

    /// <summary>
    /// The prefab for a card filter group
    /// </summary>
    [SerializeField]
    private BaseFilterGroupParts filterGroupPrefab;

    /// <summary>
    /// The prefab for an energy filter group
    /// </summary>
    [SerializeField]
    private BaseFilterGroupParts energyFilterGroupPrefab;

    /// <summary>
    /// The unowned cards filter group
    /// </summary>
    [SerializeField]
    private GameObject unownedCardsFilterGroup;

    /// <summary>
    /// Groups that we have made for our menu
    /// </summary>
    private Dictionary<int, BaseFilterGroupParts> groupsPopulated = new Dictionary<int, BaseFilterGroupParts>();

    /// <summary>
    /// If the layout has been initialized. Used to ignore disabling group layout on parent
    /// </summary>
    public bool LayoutHasBeenInitialized
    {
        // Becomes true once the first config-driven group is populated, and false again while the
        // request callback has cleared the dictionary.
        get { return groupsPopulated.Count != 0; }
    }

    /// <summary>
    /// Setup page
    /// </summary>
    public override void Setup()
    {
        // Get rid of weird null base types
        SettingsGroups.RemoveAll(e => !e);

        // Only disable groups if we have never initialized the layout
        if (!LayoutHasBeenInitialized)
        {
            foreach (CardViewSettingsGroup group in SettingsGroups)
            {
                // This only runs before any config-driven group exists, so later Setup calls keep
                // their current layout.
                group.DisableLayoutGroupOnToggleParent();
            }
        }

        // The coroutine runs on the shared AnywhereCoroutine host rather than on this page, so it
        // keeps running when the page is deactivated.
        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(RequestAndSetupConfigDocFilterGroups());

        // Update the clear filter button when the category changes
        cardCategorySelector.RemoveCategoryChangedCallback(UpdateClearFilterButtonOnCategoryChanged);
        // The callback is removed before it is added, so repeated Setup calls leave exactly one
        // registration.
        cardCategorySelector.AddCategoryChangedCallback(UpdateClearFilterButtonOnCategoryChanged);
    }

    /// <summary>
    /// Requests filter data from the CardFiltersDataManager, and then only runs 1 iteration of setup
    /// (instead of waiting for the Coroutine to run again)
    /// </summary>
    public IEnumerator RequestAndSetupConfigDocFilterGroups()
    {
        // Destroy the filter groups that are no longer relevant when we are able to gather data again from the server.
        // We will be spawning back in groups that apply to the current format.
        yield return MonoSingleton<CardFiltersDataManager>.instance.RequestCardFiltersData(Command.Obtain(groupsPopulated, (Dictionary<int, BaseFilterGroupParts> groups) =>
        {
            // Destroy all the current groups based on filters, since we are about to respawn them.
            foreach (BaseFilterGroupParts g in groups.Values)
            {
                // Destroy is deferred to the end of the frame, but clearing the dictionary below
                // frees each group index for respawning straight away.
                Destroy(g.gameObject);
            }
            groups.Clear();
        }).Execute);

        // Runs even when the request produced no groups; in that case the loop spawns nothing and
        // the page stays without config groups.
        SetupConfigDocFilterGroups();
    }

    /// <summary>
    /// Updates the visibility of the collection clear filter button based on whether or not we are filtering anything
    /// </summary>
    public void UpdateCollectionClearFilterButtonVisibility()
    {
        if (collectionClearFilterButton)
        {
            if (AreAllSettingsDefault())
            {
                collectionClearFilterButton.Hide();
            }
            else
            {
                collectionClearFilterButton.Show();
            }
        }
    }

    /// <summary>
    /// Update clear filter button on category change
    /// </summary>
    /// <param name="newCategory"></param>
    private void UpdateClearFilterButtonOnCategoryChanged(CardCategory newCategory)
    {
        UpdateCollectionClearFilterButtonVisibility();
    }

    private void SetupConfigDocFilterGroups()
    {
        // Without a prefab or a category selector nothing is spawned, and LayoutHasBeenInitialized
        // stays false.
        if (filterGroupPrefab && cardCategorySelector)
        {
            // We need to make sure that there are filters to sspawn! this might not be defined correectly in the config doc 
            // or sometiems before the async request has had time to finish. The filters will be respawned later when the data is available.
            foreach (CardFiltersData.CardFilterGroup group in MonoSingleton<CardFiltersDataManager>.instance.CardFilters.GetAllGroups())
            {
                // Only groups whose applicableCategories contain the current category are shown;
                // the others are left out entirely.
                if (group.applicableCategories.Contains(cardCategorySelector.CurrentVal))
                {
                    // Group indexes key the dictionary, so two groups that share an index get a
                    // single UI group.
                    if (!groupsPopulated.ContainsKey(group.GetGroupIndex()))
                    {
                        // Make and properly set up a new filter group
                        BaseFilterGroupParts filterGroup = Instantiate(GetPrefabForFilterGroup(group.groupType), this.transform);
                        filterGroup.name = group.groupTitleId;
                        // The group index doubles as the sibling position, so the index order
                        // decides the order on screen.
                        filterGroup.transform.SetSiblingIndex(group.GetGroupIndex());
                        filterGroup.Setup(group, this, scrollRectHelper);

                        FilterSettingGroup filterSettingGroup = filterGroup.GetFilterSettingGroup();
                        // A group that fails to yield a FilterSettingGroup still gets added to
                        // SettingsGroups; Setup's RemoveAll later strips such null entries.
                        SettingsGroups.Add(filterSettingGroup);
                        groupsPopulated.Add(group.GetGroupIndex(), filterGroup);
                    }
                    else
                    {
                        // Use existing filter group for this group index, just update its sibling index in case it has changed from a prior format
                        BaseFilterGroupParts filterGroup = groupsPopulated[group.GetGroupIndex()];
                        if (filterGroup)
                        {
                            filterGroup.transform.SetSiblingIndex(group.GetGroupIndex());

                            // Update this filter group to show the correct filter states
                            FilterSettingGroup filterGroupSettings = filterGroup.GetFilterSettingGroup();
                            if (filterGroupSettings)
                            {
                                filterGroupSettings.SetStatesForCardFilterOptions();
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Grab the appropriate filter group prefab for a given group
    /// </summary>
    /// <param name="groupType"></param>
    /// <returns></returns>
    private BaseFilterGroupParts GetPrefabForFilterGroup(CardFiltersData.CardFilterGroup.CardFilterGroupType groupType)
    {
        switch (groupType)
        {
            case CardFiltersData.CardFilterGroup.CardFilterGroupType.SINGLE_GROUP:
            case CardFiltersData.CardFilterGroup.CardFilterGroupType.SINGLE_GROUP_GENERATED_FORMAT:
            // Any unknown group type falls back to the standard filter prefab.
            default:
                return filterGroupPrefab;

            case CardFiltersData.CardFilterGroup.CardFilterGroupType.SINGLE_GROUP_ENERGY:
                return energyFilterGroupPrefab;
        }
    }

    /// <summary>
    /// Updates all of the filters for the current category to default.
    /// </summary>
    public void ResetFiltersForCategory()
    {
        // Only the groups for the current category are reset; groups that belong to other
        // categories keep their state.
        foreach (CardViewSettingsGroup group in GetAppropriateGroups())
        {
            if (group is FilterSettingGroup optionGroup)
            {
                optionGroup.SetDefaultsForCardFilterOptions();
            }
        }
    }
}

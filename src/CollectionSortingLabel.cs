/*
 * Shows a sort summary label built from the selected sorting method and direction, and forwards
 * queries about those settings to their groups. The label refreshes whenever the card category
 * changes, through the callback registered in Start.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class CollectionSortingLabel : MonoBehaviour
{
    [SerializeField] private LocText label = null;
    [SerializeField] private SortingDirectionSettingGroup sortDirectionSelection = null;
    [SerializeField] private SortingSettingsPage sortMethodSelection = null;
    [SerializeField] private GlobalCategorySelector cardCategorySelector = null;

    private void Start()
    {
        cardCategorySelector.AddCategoryChangedCallback(UpdateLabelWhenCategoryChanges);
    }

    public SortingMethodSettingGroup GetApplicableSortingMethodGroup()
    {
        return sortMethodSelection.GetApplicableSortingMethodGroup();
    }

    public bool IsSortingDirectionReversed()
    {
        return sortDirectionSelection.IsSortingDirectionReversed();
    }

    public SortingSettingGroup GetCardStackingInfo()
    {
        return sortMethodSelection.cardStacking;
    }
    
    public void UpdateLabel()
    {
        if (label != null)
        {
            string sortingMethodName =
                sortMethodSelection.GetApplicableSortingMethodGroup().GetCurrentSortingMethodName();

            sortDirectionSelection.GetCurrentSortDirectionString(out string primarySort, out string secondarySort);
            // The method name and both direction strings become the three arguments of the
            // sort_sort_by_method_order text.
            label.SetTextByIDFormatIDs("sort_sort_by_method_order", sortingMethodName, primarySort, secondarySort);
        }
    }

    public void UpdateLabelWhenCategoryChanges(CardCategory category)
    {
        UpdateLabel();
    }
}

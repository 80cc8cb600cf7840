/*
 * Refreshes the sorting labels on start and, when toggled, flips the sort direction before asking
 * the collection drawer to re-sort.
 */
using UnityEngine;

public class QuickChangeSortingOrderActions : MonoBehaviour
{
    public SortingSettingsPage sortingSettingsPage;
    private void Start()
    {
        if (sortingSettingsPage)
        {
            sortingSettingsPage.GetApplicableSortingMethodGroup().UpdateLabels();
        }    
    }

    public void ToggleDirection()
    {
        if (sortingSettingsPage)
        {
            sortingSettingsPage.sortDirection.ToggleSelection();
        }

        // The re-sort runs even when no settings page is assigned.
        MonoSingleton<PopulateCollectionDrawer>.instance.OnSortingChanged();
    }
}

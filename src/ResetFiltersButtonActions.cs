/*
 * Repopulates the collection drawer using the category currently selected in the assigned category
 * selector.
 */
using UnityEngine;

public class ResetFiltersButtonActions : MonoBehaviour
{
    [SerializeField] private GlobalCategorySelector cardCategorySelector;
    public void PopulateDrawer()
    {
        MonoSingleton<PopulateCollectionDrawer>.instance.PopulateCollectionByCategory(cardCategorySelector.CurrentVal);
    }
}

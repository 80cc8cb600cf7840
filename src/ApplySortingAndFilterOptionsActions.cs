/*
 * Button hook that tells the collection drawer singleton its sorting changed.
 */
using UnityEngine;

public class ApplySortingAndFilterOptionsActions : MonoBehaviour
{
    public void Apply()
    {
        MonoSingleton<PopulateCollectionDrawer>.instance.OnSortingChanged();
    }
}

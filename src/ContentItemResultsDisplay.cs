using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The summary shown at the end of an item grant; it holds the granted items while it is visible.
/// </summary>
public class ContentItemResultsDisplay : MonoBehaviour
{
    private readonly List<GrantedItem> shownItems = new List<GrantedItem>();

    public void Show(List<GrantedItem> grantedItems)
    {
        shownItems.Clear();
        shownItems.AddRange(grantedItems);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        shownItems.Clear();
        gameObject.SetActive(false);
    }
}

/*
 * When the expandable search bar closes, clears the search term and refreshes the deck selection,
 * but only if a deck controller is assigned.
 */
using UnityEngine;

public class PortraitDeckSearchBar : ExpandableSearchBar
{
    [Header("Required Reference")]
    [SerializeField]
    private HUBDeckSelectController deckSelectManager;

    protected override void OnClose(string searchTerm)
    {
        if(deckSelectManager)
        {
            SearchTermUpdated("");
            deckSelectManager.UpdateCurrentSelection(false);
        }
    }
}

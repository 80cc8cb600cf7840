/*
 * Passes the format of whichever toggle turns on to the deck selector as a string, and the
 * selector updates its UI. Toggles turning off are ignored, and silent changes are still passed
 * on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeckFormatToggleGroup : ImprovedToggleGroup
{
    [SerializeField]
    private HUBDeckSelectController deckSelector;

    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // The cast requires every toggle in this group to be a DeckFormatToggle.
        DeckFormatToggle formatToggle = (DeckFormatToggle)updatedToggle;
        if(updatedToggle.IsOn)
        {
            deckSelector.SetCurrentFormatAndUpdateUI(formatToggle.format.ToString());
        }
    }
}

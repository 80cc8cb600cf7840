/*
 * Shows a deck's current size and the size its format requires, each inserted into the label's
 * starting resource string.
 */
using Rainier.Deck.DeckValidation;
using SharedSDKUtils;
using LANNOLIX.Localization;
using UnityEngine;

public class DeckCountDisplay : MonoBehaviour
{
    [SerializeField] private LocText cardCount;
    [SerializeField] private LocText maxCardCount;

    public void UpdateCount(DeckInfo deck, string format = "standard")
    {
        // Either label may be unassigned; each is filled only when present.
        if (cardCount)
        {
            cardCount.SetTextByIDFormat(cardCount.startResourceId, deck.size);
        }

        if (maxCardCount)
        {
            maxCardCount.SetTextByIDFormat(maxCardCount.startResourceId, DeckValidationUtils.GetDeckSizeForFormat(format));
        }
    }
}

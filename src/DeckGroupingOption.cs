/*
 * Marks a toggle with the deck grouping it selects.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeckGroupingOption : MonoBehaviour
{
    public DeckGroupingToggleGroup.DeckGrouping deckGrouping;
}

/*
 * A single filter toggle in the battle deck list. Turning it on tells the selection controller to
 * switch to this filter type. The count it is given both labels the toggle and disables it when
 * nothing matches.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class DeckListFilter : MonoBehaviour
{
    public Toggle AttachedToggle
    {
        get
        {
            return myToggle;
        }
    }

    public DeckFilterType FilterType
    {
        get
        {
            return filterTypeForToggle;
        }
    }

    [SerializeField]
    private Toggle myToggle;
    [SerializeField]
    private TextMeshProUGUI countText;
    [SerializeField]
    private DeckFilterType filterTypeForToggle;

    [SerializeField]
    private BattleDeckSelectionController deckSelectionController;

    public void FilterChanged(bool newValue)
    {
        // Turning the toggle off reports nothing, so only the newly chosen filter is sent.
        if(newValue)
        {
            deckSelectionController.FilterTypeChanged(filterTypeForToggle);
        }
    }

    public void UpdateWithCount(int count)
    {
        // A count of zero or less makes the toggle non-interactive.
        myToggle.interactable = count > 0;
        countText.text = "" + count;
    }
}

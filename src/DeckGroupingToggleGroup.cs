/*
 * Turns toggle changes into deck grouping choices. A non-silent change on a toggle that has a
 * DeckGroupingOption calls the single registered callback with that grouping.
 */
using UnityEngine;
using UnityEngine.Events;

public class DeckGroupingToggleGroup : ImprovedToggleGroup
{
    public enum DeckGrouping
    {
        ALL,
        RECENTS,
        FAVORITES
    }

    [SerializeField]
    private ImprovedToggle defaultGroupingOption;

    /// <summary>
    /// Only one callback is held, so registering again replaces the previous one.
    /// </summary>
    private UnityAction<DeckGrouping> onFilterStatusChangedAction = null;

    public override void SetToDefault()
    {
        this.defaultGroupingOption.SetState_Reinvoke(true);
    }

    public void SetFilterStatusChangedAction(UnityAction<DeckGrouping> statusChange)
    {
        onFilterStatusChangedAction = statusChange;
    }

    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // Unlike the format group, this reports toggles turning off as well as on.
        if (!silent)
        {
            DeckGroupingOption deckGroupingOption = updatedToggle.GetComponent<DeckGroupingOption>();
            // Toggles without a grouping marker are skipped.
            if (deckGroupingOption == null)
            {
                return;
            }

            onFilterStatusChangedAction?.Invoke(deckGroupingOption.deckGrouping);
        }
    }
}

/*
 * Lets the player pick rock, paper or scissors. Setup stores the overlay and the callback from the
 * setup data and subscribes OptionSelected to the overlay's timer expiry, so a pick takes the same
 * path whether it comes from a click or from the timer. OptionSelected reports the index to the
 * overlay, runs the callback and passes the matching loc ID to the match's RPS result when one
 * exists, and Cleanup removes the timer subscription.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

public class SelectRPSModalOption : ModalDrawerOption
{
    public class SelectRPSSetupData : ModalDrawerOption.ModalOptionSetupData
    {
        public TextSelectionOverlay optionSelectionListener;
        public Action onOptionSelect;

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.RockPaperScissors;
        }

        public SelectRPSSetupData(TextSelectionOverlay parentOverlay, Action optionSelectCallback)
        {
            optionSelectionListener = parentOverlay;
            onOptionSelect = optionSelectCallback;
        }
    }

    private TextSelectionOverlay optionSelectionListener;
    private Action onOptionSelected;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        if (setupData is SelectRPSSetupData details)
        {
            optionSelectionListener = details.optionSelectionListener;
            optionSelectionListener.onTimerExpired += OptionSelected;
            onOptionSelected = details.onOptionSelect;
        }
        else
        {
            // Clearing the overlay makes OptionSelected log instead of reporting and lets Cleanup
            // skip the unsubscribe.
            optionSelectionListener = null;
            Debug.LogError("SetupData is not a SelectRPSSetupData. Please ensure you have the right prefab slotted into the ModalDrawerBuilder for this EntryType (RockPaperScissors)");
        }
    }

    public void OptionSelected(int optionIndex)
    {
        if(optionSelectionListener)
        {
            optionSelectionListener.SelectOption(optionIndex);
        }
        else
        {
            Debug.LogError($"Option {optionIndex} selected without a TextSelectionOverlay assigned to report selection to.");
        }

        onOptionSelected?.Invoke();

        // Only the local choice is known here, so the result is set up with the opponent's
        // selection left unknown.
        if(MatchManager.instance?.RpsResult != null)
        {
            MatchManager.instance.RpsResult.SetupWithUnknownOpponentSelection(ConvertOptionIndexToRpsString(optionIndex));
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();

        if(optionSelectionListener)
        {
            optionSelectionListener.onTimerExpired -= OptionSelected;
        }    
    }

    /// <summary>
    /// Indexes 0, 1 and 2 map to the rock, paper and scissors loc IDs; any other index gives an
    /// empty string.
    /// </summary>
    private string ConvertOptionIndexToRpsString(int optionIndex)
    {
        switch (optionIndex)
        {
            case 0:
                return "option_rock";
            case 1:
                return "option_paper";
            case 2:
                return "option_scissors";
            default:
                return "";
        }
    }
}

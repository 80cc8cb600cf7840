/*
 * Presents a text-option selection as an overlay and writes the chosen index back into the
 * selection. StoreCastedSelection keeps the selection only when it is a TextSelection.
 * SelectOption records the index and submits, which populates the response. When the timer runs
 * out, a random option is chosen, reported through onTimerExpired and then submitted; CleanUp
 * recycles and clears storedCallbacks.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using LANNOLIX.Commands;
using UnityEngine;

public class TextSelectionOverlay : PlayerSelectionOverlay
{
    TextSelection textSelection;
    public List<ICommand> storedCallbacks { get; private set; } = new List<ICommand>();
    
    public override bool ShowBackButton => false;
    public Action<int> onTimerExpired;

    /// <summary>
    /// Stays -1 until an option is chosen.
    /// </summary>
    int selectedOptionIndex = -1;

    protected override void StoreCastedSelection(PlayerSelection playerSelection)
    {
        // Cleared first, so a selection of another kind leaves no stale TextSelection behind.
        textSelection = null;

        base.StoreCastedSelection(playerSelection);
        if(playerSelection.variableSelection is TextSelection casted_)
        {
            textSelection = casted_;
        }
    }


    public void SelectOption(int optionIndex)
    {
        selectedOptionIndex = optionIndex;
        SubmitSelectionAndClose();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);

    }

    protected override void PopulatePlayerSelectionResponse()
    {
        if(textSelection != null)
        {
            textSelection.selectedIndex = selectedOptionIndex;
        }
    }

    protected override void CleanUp()
    {
        base.CleanUp();
        
        foreach(var callback in storedCallbacks)
        {
            callback.Recycle();
        }
        storedCallbacks.Clear();
    }

    public List<string> GetOptions()
    {
        if(textSelection != null)
        {
            return textSelection.options;
        }
        else
        {
            return new List<string>();
        }
    }

    public override void OnTimeExpired()
    {
        // Without a TextSelection, the current index is submitted (-1 if no option was chosen);
        // otherwise Random.Range with an int upper bound picks an index from 0 to Count - 1.
        int selected = selectedOptionIndex;
        if(textSelection != null)
        {
            selected = UnityEngine.Random.Range(0,textSelection.options.Count);
        }
        onTimerExpired?.Invoke(selected);
        base.OnTimeExpired();
        SelectOption(selected);
    }
} 

/*
 * Filters the debug screen's registered entries by a typed term and shows the matches in place of
 * the active directory's contents. UpdateSearchResults checks the term, then either runs a full
 * pass over every directory and entry or narrows the last result list. It hands the materialized
 * list to the screen's ForceDisplayContents. An emptied term goes through ClearSearch, which
 * empties the field and asks the screen to refresh. SetUpSearchBar must run first, because the
 * screen and the stored term are read from the setup parameters it installs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DebugCommandSearchField : DebugTextField
{
    [SerializeField] private UnityEngine.UI.Button clearSearchButton;
    
    public class SetupParams : DebugTextField.SetupParams
    {
        public EasyDebugScreen Debugger { get; }
        public string currentSearchString = "";

        public SetupParams(EasyDebugScreen debugger)
            : base("Search", "", DataScope.Local, null, () => "", 1, false)
        {
            Debugger = debugger;
        }
    }

    private SetupParams MySetupParams => typedSetupData as SetupParams;
    private EasyDebugScreen Debugger => MySetupParams.Debugger;

    private List<DebugLayoverUiElementSetup> currentShownResults;

    /// <summary>
    /// Terms of one or two characters return before any filtering, so the current display stays as
    /// it is: "he" does nothing, while "hea" searches.
    /// </summary>
    private const int MinSearchStrLength = 3;
    
    public void SetUpSearchBar(SetupParams debugTextFieldParams)
    {
        Setup(debugTextFieldParams);
    }

    public void ClearSearch()
    {
        MySetupParams.currentSearchString = null;
        inputField.SetTextWithoutNotify("");
        Debugger.Refresh();
    }

    public void UpdateSearchResults(string newSearchString)
    {
        if (clearSearchButton)
        {
            clearSearchButton.gameObject.SetActive(!newSearchString.IsNullOrEmpty());
        }
        if (newSearchString.IsNullOrEmpty())
        {
            ClearSearch();
            return;
        }
        
        if (newSearchString.Length < MinSearchStrLength) return;
        
        // A full pass runs when no term is stored or the new term does not contain the stored one.
        // Otherwise the previous results are narrowed, since any entry that matches the longer
        // term already matched the shorter one.
        if (MySetupParams.currentSearchString.IsNullOrEmpty() ||
            !newSearchString.Contains(MySetupParams.currentSearchString))
        {
            currentShownResults = GetFirstPassSearchResults(newSearchString).ToList();
        }
        else
        {
            currentShownResults = RefineSearchWithTerm(newSearchString, currentShownResults).ToList();
        }

        MySetupParams.Debugger.ForceDisplayContents(currentShownResults);
    }

    private IEnumerable<DebugLayoverUiElementSetup> GetFirstPassSearchResults(string firstSearchString)
    {
        var allUiElements = Debugger.AllDirectoriesAndContent_DepthFirst();
        return RefineSearchWithTerm(firstSearchString, allUiElements);
    }

    private static IEnumerable<DebugLayoverUiElementSetup> RefineSearchWithTerm(string searchString, 
        IEnumerable<DebugLayoverUiElementSetup> currentSearchResults)
    {
        foreach (var possibleMatch in currentSearchResults)
        {
            // Settable variables with Global scope are left out of every result list.
            if (possibleMatch is ISettableVariable possibleVariable && possibleVariable.Scope == DataScope.Global)
            {
                continue;
            }
            if (possibleMatch.AccessName.Contains(searchString, StringComparison.OrdinalIgnoreCase))
            {
                yield return possibleMatch;
                // A matching non-legacy command button is followed by its argument entries, so its
                // inputs come along with it.
                if (possibleMatch is DebugLayoverButton.SetupParams buttonSetupParams && !buttonSetupParams.IsLegacyCommand)
                {
                    foreach (var argument in buttonSetupParams.ArgumentInputUiSetupPackets)
                    {
                        yield return argument;
                    }
                }
            }
        }
    }
}

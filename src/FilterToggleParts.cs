using LANNOLIX.Localization;
using UnityEngine;

/// <summary>
/// UI parts for a single card filter option, pairing its label, query and toggle with the option data
/// </summary> 
public class FilterToggleParts : CardFilterOptionDataHolder
{
    /// <summary>
    /// Text for filter option
    /// </summary>
    public LocText optionText;

    /// <summary>
    /// Filtering query for this option
    /// </summary>
    public PartialCardQuery partialCardQuery;

    /// <summary>
    /// The improved toggle for this option
    /// </summary>
    public ImprovedToggle improvedToggle;

    /// <summary>
    /// Used at runtime to set up the option with the desired parent groupt and options
    /// </summary>    
    public void Setup(CardFiltersData.CardFilterOption optionData, ImprovedToggleGroup parentGroup)
    {
        // The option is stored even when it is null, so the holder is cleared rather than left
        // pointing at earlier data.
        SetCardFilterOption(optionData);

        if (optionData == null)
        {
            return;
        }

        if (optionText)
        {
            optionText.SetTextByID(optionData.optionId);
        }

        if (partialCardQuery)
        {
            partialCardQuery.partialQuery = optionData.queryPart;
        }

        if (improvedToggle)
        {
            improvedToggle.SetParentGroup(parentGroup);
            // Silent, so building the UI does not count as a user change to the filter.
            improvedToggle.SetState_Silent(optionData.GetOptionState());
        }
    }

}

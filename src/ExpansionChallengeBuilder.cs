/*
 * Builds the expansion challenge screen from the data held by ExpansionChallengeManager. It parses
 * the end date as UTC and then initialises the header, experience bar and tier list through the
 * owning screen controller. Initialize must run first because it stores that controller.
 */
using System;
using System.Globalization;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using UnityEngine;

public class ExpansionChallengeBuilder : MonoBehaviour
{
    [Header("References")] 
    
    private HUBExpansionChallengeScreenController? controller;
    /// <summary>
    /// Null when the manager had no challenge loaded. In that case nothing is built and endDate
    /// keeps its default value.
    /// </summary>
    public ExpansionChallengeData? LoadedChallengeData { get; private set; }
    public DateTime endDate { get; private set; }

    public void Initialize(HUBExpansionChallengeScreenController controller)
    {
        this.controller = controller;
        
        LoadedChallengeData = ExpansionChallengeManager.instance.LoadedChallengeData;

        if (LoadedChallengeData != null)
        {
            CreateExpansionChallenge(LoadedChallengeData);
        }
    }
    
    private void CreateExpansionChallenge( ExpansionChallengeData expansionChallengeData)
    {
        // The date is parsed with invariant culture and converted to UTC; for example,
        // "2030-01-01T00:00:00+02:00" gives 2029-12-31 22:00 UTC.
        if (DateTime.TryParse(
                expansionChallengeData.endDate,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal,
                out DateTime endTime))
        {
            endDate = endTime;
        }
        else
        {
            // An unparsable date becomes MaxValue, so countdowns driven by it never reach zero.
            endDate = DateTime.MaxValue;
        }

        // endDate is already set here, so the header's timer gets the parsed value.
        controller!.header.Initialize(LoadedChallengeData!, endDate, controller.serverData!.challengePassActive);
        controller!.exp.Initialize(controller.serverData);
        controller!.tiers.Initialize(this.controller, expansionChallengeData.expansionTiers);
    }
}

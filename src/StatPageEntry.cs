/*
 * Fills one stats row. The name is set by resource ID, and the count is formatted into the count
 * label's own start resource ID.
 */
using MatchLogic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class StatPageEntry : MonoBehaviour {

    [SerializeField]
    private LocText statNameDisplay;

    [SerializeField]
    private LocText statCountDisplay;

    public void Setup(string statName, int statCount)
    {
        statNameDisplay.SetTextByID(statName);
        statCountDisplay.SetTextByIDFormat(statCountDisplay.startResourceId, statCount);
    }
}

/*
 * Overlay tooltip that starts hidden and, given a localization ID, sets its text and then shows
 * itself.
 */
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;

public class ProfessorTooltip : OverlayScreenGroup
{
    [SerializeField] LocText tooltipText;

    protected override void Start()
    {
        Deactivate();
    }

    public void ActivateWithText(string locID)
    {
        tooltipText.SetTextByID(locID);
        Activate();
    }
}

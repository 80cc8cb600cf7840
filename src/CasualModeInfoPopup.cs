/*
 * Chooses the popup's header, body and bottom localization IDs from the hub game mode and the
 * screen aspect, then runs the base activation.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class CasualModeInfoPopup : InfoPopup
{
    [SerializeField]
    LocText bottomText;

    override public void Activate()
    {
        // Any mode other than Standard falls to the expanded strings.
        bool isStandardMode = HUBGameModeController.gameMode == MatchLogic.GameMode.Standard;

        headerText.SetTextByID(isStandardMode ? "casual_welcome_standard" : "casual_welcome_expanded");
        bodyText.SetTextByID(GameManager.IsLandscapeAspectRatio() ? "casual_info_landscape" : "casual_info");
        bottomText.SetTextByID(isStandardMode ? "casual_standard_expansions" : "casual_expanded_expansions");

        base.Activate();
    }
}

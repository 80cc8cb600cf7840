using _Rainier.Scripts.Decorators;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeckValidityOverlay : OverlayScreenGroup
{
    [SerializeField, RequiredDecorator("Right red Exit button shown on exit when invalid.")]
    private Button exitButton;

    [SerializeField, RequiredDecorator("Loc Text of cancel or close button")]
    private LocText leftCancelCloseLocText;

    [SerializeField, RequiredDecorator("Bottom section updated with summary of validation.")]
    private LocText bottomSummary;

    [SerializeField, RequiredDecorator("Component for all shared validation setup.")]
    public DeckValidityDrawer deckValidityDrawer;
    
    /// <summary>
    /// When the overlay is activate we update loc and appearance.
    /// </summary>
    public override void OnActivate()
    {
        // Reads the drawer's package and mode, so InitializeValidityDrawer must run before
        // activation.
        UpdateValidationTextSummary(HUBGameModeController.gameMode);
        UpdateRedExitButton(deckValidityDrawer.CurValidationMode);
        UpdateLeftCloseCancelButton(deckValidityDrawer.CurValidationMode);
        // Text and buttons are updated before the base activation runs.
        base.OnActivate();
    }

    /// <summary>
    /// Exit mode needs the red at the right bottom of not ready to exit.
    /// </summary>
    /// <param name="validationMode">Which mode are we validating.</param>
    private void UpdateRedExitButton(DeckValidityDrawer.ValidationMode validationMode)
    {
        // Only Exit mode with errors offers the red exit.
        exitButton.gameObject.SetActive(validationMode == DeckValidityDrawer.ValidationMode.Exit && deckValidityDrawer.HasValidationErrors);
    }

    /// <summary>
    /// Bottom left had two cases close and cancel.
    /// </summary>
    /// <param name="validationMode">Which mode.</param>
    void UpdateLeftCloseCancelButton(DeckValidityDrawer.ValidationMode validationMode)
    {
        if (leftCancelCloseLocText)
        {
            // Test mode shows close. Exit with errors shows cancel. Exit without errors shows
            // exit.
            string locId = "global_exit";

            if (validationMode == DeckValidityDrawer.ValidationMode.Test)
            {
                locId = "global_close";
            }
            else if (deckValidityDrawer.HasValidationErrors)
            {
                locId = "global_cancel";
            }

            leftCancelCloseLocText.SetTextByID(locId);
        }
    }

    /// <summary>
    /// Called as a result of handling cancel or discard request.
    /// </summary>
    /// <param name="onConfirmExit">The action to perform after navigation.</param>
    public void SetOnExitAction(UnityAction onConfirmExit)
    {
        if (exitButton)
        {
            // Cleared first so repeated calls don't stack exit actions.
            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(onConfirmExit);
            // Added after the confirm action, so the overlay closes once that action has run.
            exitButton.onClick.AddListener(Deactivate);

            RefreshableListenerUtility.RefreshAttachedListeners(exitButton.gameObject);
        }
    }

    /// <summary>
    /// By mode we have different bottom location for summary. This is bottom bar directional to change how to use dock controls or how to edit a deck.
    /// </summary>
    /// <param name="gameMode">Standard vs expanded bottom right.</param>
    private void UpdateValidationTextSummary(MatchLogic.GameMode gameMode)
    {
        string locId = "";

        if (!deckValidityDrawer.HasValidationErrors)
        {
            locId = gameMode == MatchLogic.GameMode.Expanded ? deckValidityDrawer.validityConfig.deckValidExpandedLocId : deckValidityDrawer.validityConfig.deckValidStandardLocId;
        }
        else if (deckValidityDrawer.CurValidationMode == DeckValidityDrawer.ValidationMode.Test)
        {
            string notLegalLocId = gameMode == MatchLogic.GameMode.Expanded ? deckValidityDrawer.validityConfig.notLegalExpandedLocId : deckValidityDrawer.validityConfig.notLegalStandardLocId;
            string notLegalText = LocalizationManager.Instance.GetString(notLegalLocId);
            string pleasAddressText = LocalizationManager.Instance.GetString(deckValidityDrawer.validityConfig.pleaseAddressLocId);

            // Two localized strings are joined with a break tag, so the text is set directly and
            // the method returns before the id path.
            bottomSummary.SetTextDirect(notLegalText + "<br><br>" + pleasAddressText);
            return;
        }
        else
        {
            locId = gameMode == MatchLogic.GameMode.Expanded ? deckValidityDrawer.validityConfig.deckNotExpandedExitLocId : deckValidityDrawer.validityConfig.deckNotStandardExitLocId;
        }

        // An empty loc id in the config leaves the summary unchanged.
        if (!locId.IsNullOrEmpty())
        {
            bottomSummary.SetTextByID(locId);
        }
    }

    /// <summary>
    /// Initialize package with the invalid states
    /// </summary>
    /// <param name="curErrorPackage"></param>
    /// <param name="curValidationMode"></param>
    public void InitializeValidityDrawer(DeckValidationService.DeckValidPackage curErrorPackage, DeckValidityDrawer.ValidationMode curValidationMode)
    {
        deckValidityDrawer.InitializeDrawer(curErrorPackage, curValidationMode);
    }
}

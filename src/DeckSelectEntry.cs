/*
 * A single row in a deck selection list. It holds a deck and shows the deck's info, whether the
 * deck is invalid, and which constructed modes use it as the active deck. Clicks on the row, its
 * settings button and its star go up to the owning DeckSelectList or to the controller, both given
 * in Setup, so Setup must run before any of those handlers. The selection highlight is shown
 * through the marker's alpha.
 */
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.UI;
using UnityEngine;
using UnityEngine.UI;

public class DeckSelectEntry : HUBGroupController
{
    public DeckInfo storedDeck { get; private set; }

    [SerializeField]
    private DeckInfoDisplay deckInfoDisplay;
    [SerializeField]
    private CanvasGroup selectionMarker;
    [SerializeField]
    private Image activeDeckIcon;
    [SerializeField]
    private Image additionalActiveDeckIcon;
    [SerializeField]
    private Image invalidDeckIcon;

    /// <summary>
    /// DeckSelectList calls this only for decks that have an entry in its validation results, and
    /// it changes only the invalid icon.
    /// </summary>
    public virtual void SetupCustomElement(DeckInfo deckInfo, MatchLogic.GameMode gameMode, DeckValidationService.DeckValidPackage errors)
    {
        invalidDeckIcon.gameObject.SetActive(!errors.isValid);
    }

    private DeckSelectList parentList;

    private HUBDeckSelectController deckSelectController;

    public void Setup(DeckInfo deckInfo, MatchLogic.GameMode deckFormat, DeckSelectList list, HUBDeckSelectController controller, bool standardActive, bool expandedActive)
    {
        storedDeck = deckInfo;
        parentList = list;
        deckSelectController = controller;
        deckInfoDisplay.SetupForDeck(deckInfo);
        // The highlight is recomputed on every Setup because rows are pooled and reused for
        // different decks.
        SetActiveHighlight(standardActive, expandedActive, deckFormat);
    }

    /// <summary>
    /// Any mode other than expanded constructed gets the standard color.
    /// </summary>
    private Color GetModeColor(MatchLogic.GameMode gameMode)
    {
        switch(gameMode)
        {
            case MatchLogic.GameMode.STANDARD_CONSTRUCTED:
                return HUBGameModeController.StandardColor;
            case MatchLogic.GameMode.EXPANDED_CONSTRUCTED:
                return HUBGameModeController.ExpandedColor;
            default:
                return HUBGameModeController.StandardColor;
        }
    }

    public bool IsValidForFormat(string format)
    {
        DeckValidationService.DeckValidPackage validPackage;
        // Validates the stored deck against a format name and returns only the pass or fail
        // result, dropping the error details.
        Rainier.Deck.DeckValidation.DeckValidationUtils.ValidateDeck(storedDeck, format, out validPackage);
        return validPackage.isValid;
    }

    public void ReportDeckOptionClicked()
    {
        parentList.DeckSelectedInList(storedDeck, this);
    }

    public void ReportDeckSettingsClicked()
    {
        parentList.SettingsSelectedInList(storedDeck);
    }

    public void ReportStarToggled(bool isOn)
    {
        // Unity's bool check skips the call when no controller was given or the controller has
        // been destroyed.
        if(deckSelectController)
        {
            deckSelectController.FavoriteStatusModified(storedDeck, isOn);
        }
    }

    public string DeckName
    {
        get
        {
            return storedDeck.deckName;
        }
    }

    public override void Activate()
    {
        selectionMarker.alpha = 1.0f;
    }

    public override void Deactivate()
    {
        selectionMarker.alpha = 0.0f;
    }

    /// <summary>
    /// Both flags set with a second icon present gives the standard color on the main icon and the
    /// expanded color on the second icon. Neither flag set makes the main icon transparent.
    /// Otherwise the main icon takes one color. Example: both flags true with no second icon falls
    /// to the last branch and shows the expanded color.
    /// </summary>
    public void SetActiveHighlight(bool standardActive, bool expandedActive, MatchLogic.GameMode gameMode)
    {
        // The second icon is hidden first so that a reused row does not keep it from an earlier
        // deck.
        if (additionalActiveDeckIcon != null)
        {
            additionalActiveDeckIcon.gameObject.SetActive(false);
        }
        if (standardActive & expandedActive && additionalActiveDeckIcon != null)
        {
            additionalActiveDeckIcon.gameObject.SetActive(true);
            activeDeckIcon.color = HUBGameModeController.StandardColor;
            additionalActiveDeckIcon.color = HUBGameModeController.ExpandedColor;
        }
        else if (standardActive == false && expandedActive == false)
        {
            activeDeckIcon.color = Color.clear;
        }
        else
        {
            Color centerColor = HUBGameModeController.StandardColor;
            if (expandedActive == true)
            {
                centerColor = HUBGameModeController.ExpandedColor;
            }

            activeDeckIcon.color = centerColor;
        }
    }
}

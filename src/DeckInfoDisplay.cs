/*
 * Fills a deck summary with the deck's name, its customization trio and an invalid marker judged
 * against a game mode, and subclasses add more through SetupExtraDisplayElements. A null deck
 * resets the name to its starting localization id and hides the other parts. Visibility is driven
 * through the animator's Visible flag.
 */
using MatchLogic;
using SharedSDKUtils;
using LANNOLIX.Controller;
using LANNOLIX.Localization;
using UnityEngine;

public class DeckInfoDisplay : MonoBehaviour
{
    [SerializeField] private LocText deckName;
    [SerializeField] private DeckCustomizationTrio customizationDisplay;
    [SerializeField] private GameObject invalidIcon = null;
    [SerializeField] private Animator animator;
    
    public void SetupForDeck(DeckInfo d)
    {
        // Uses the hub's current game mode for the validity check.
        SetupForDeck(d, HUBGameModeController.gameMode);
    }

    public void SetupForDeck(DeckInfo d, GameMode gameMode)
    {
        if (d == null)
        {
            // Every inspector reference except the animator is optional and is checked before use.
            if (deckName) deckName.SetTextByID(deckName.startResourceId);
            if (customizationDisplay) customizationDisplay.gameObject.SetActive(false);
            if(invalidIcon) invalidIcon.SetActive(false);
        }
        else
        {
            if (deckName) deckName.SetTextDirect(d.deckName);
            if (customizationDisplay) {
                customizationDisplay.gameObject.SetActive(true);
                customizationDisplay.SetupForDeck(d);
            }

            if (invalidIcon) {
                if (d.IsValid(gameMode)) {
                    invalidIcon.SetActive(false);
                }
                else {
                    invalidIcon.SetActive(true);
                }
            }

            // Called only for a non-null deck, after the built-in parts are set.
            SetupExtraDisplayElements(d);
        }
    }

    public void ToggleDisplay(bool state)
    {
        animator.SetBool(visibleHash, state);
    }

    protected virtual void SetupExtraDisplayElements(DeckInfo d)
    {
    }

    /// <summary>
    /// The parameter hash is computed once instead of hashing the name on each toggle.
    /// </summary>
    private static readonly int visibleHash = Animator.StringToHash("Visible");
}

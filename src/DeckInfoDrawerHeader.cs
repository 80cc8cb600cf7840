/*
 * Refreshes a deck drawer's header for a selected deck: the customization display, the title, and
 * which of two active-deck icons is lit for the current hub game mode. Each reference is optional
 * and is skipped when unassigned. On enable, it hooks the edit button to the deck panel's edit
 * action.
 */
using System;
using Rainier.Deck.DeckValidation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;

public class DeckInfoDrawerHeader : MonoBehaviour
{
	// Header
	[Header("Required References")]
	public DeckCustomizationTrio deckDisplay;
	public TextMeshProUGUI deckTitle;
	public Button editDeckButton;
	[RequiredDecorator("Icon shown for standard active deck.")]
	public GameObject activeDeckIndicator;
	[RequiredDecorator("Icon shown for expanded active deck.")]
	public GameObject expandedActiveDeckIndicator;

	//References from outside the panel.
	public DeckPanel_L deckPanel;
	
	
	//Updating the UI
	public void UpdateHeader(SharedSDKUtils.DeckInfo selected)
	{
		// A null deck leaves the header exactly as it was.
		if (selected == null) return;
		if (deckDisplay) deckDisplay.SetupForDeck(selected);
		if (deckTitle) deckTitle.SetText(selected.deckName);
		//Update active deck icon
		if (activeDeckIndicator && expandedActiveDeckIndicator) UpdateActiveDeckIcon(selected);
	}


	private void UpdateActiveDeckIcon(SharedSDKUtils.DeckInfo selected)
	{
		DeckValidationManager.TryGetActiveDeck(HUBGameModeController.gameMode, out SharedSDKUtils.DeckInfo activeDeck);
		// If no active deck comes back for the mode, the null-conditional makes isActiveDeck
		// false.
		bool isActiveDeck = activeDeck?.Equals(selected) ?? false;

		// At most one icon shows. Expanded uses the expanded icon, and every other mode uses the
		// standard one.
		switch (HUBGameModeController.gameMode)
		{
			case MatchLogic.GameMode.Expanded:
				activeDeckIndicator.SetActive(false);
				expandedActiveDeckIndicator.SetActive(isActiveDeck);
				break;
			default:
				activeDeckIndicator.SetActive(isActiveDeck);
				expandedActiveDeckIndicator.SetActive(false);
				break;
		}
	}
	
	
    public void OnEnable()
	{
		if (editDeckButton && deckPanel)
		{
			// Removing before adding stops repeated enables from stacking duplicate listeners.
			editDeckButton.onClick.RemoveListener(deckPanel.DeckEditButtonActions);
			editDeckButton.onClick.AddListener(deckPanel.DeckEditButtonActions);
		}
	}

}

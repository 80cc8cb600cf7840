/*
 * Deck options popup that forwards each menu choice to whichever owner is assigned, trying
 * editDeckController first and then deckPanel, and closes itself after each choice. Validate is
 * handled only by editDeckController and duplicate only by deckPanel. Other actions work with
 * either owner.
 */
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LandscapeDeckOptions : HUBGroupController
{
    [Header("External Required Reference: Choose One")]
    [SerializeField] private HUBEditDeckController editDeckController;
    [SerializeField] private DeckPanel_L deckPanel;

    [Header("Required References")]
    [SerializeField] private LocText deckNameText;

    // Public Methods //////////////////////////////////////////////////////////////

    public void ShowPopup(string deckName)
    {
        // The name label is optional; the popup still opens without it.
        if (deckNameText) deckNameText.SetTextDirect(deckName);
        Activate();
    }

    public void Settings_OpenCustomizationWindow()
    {
        if (editDeckController) editDeckController.Settings_OpenCustomizationWindow();
        else if (deckPanel) deckPanel.OpenCustomizationButtonActions();
        // Deactivates even when neither owner is assigned, so the popup always closes after a
        // choice.
        Deactivate();
    }

    public void Settings_TestDeck()
    {
        if (editDeckController) editDeckController.Settings_TestDeck();
        else if (deckPanel) deckPanel.TestDeckButtonActions();
        Deactivate();
    }

    public void Settings_OpenValidateMenu()
    {
        // With only deckPanel assigned, this just closes the popup.
        if (editDeckController) editDeckController.Settings_OpenValidateMenu();
        Deactivate();
    }

    public void Settings_DuplicateDeck()
    {
        // With only editDeckController assigned, this just closes the popup.
        if (deckPanel) deckPanel.DuplicateDeckButtonActions();
        Deactivate();
    }

    public void Settings_ExportToClipboard()
    {
        if (editDeckController) editDeckController.Settings_ExportToClipboard();
        else if (deckPanel) deckPanel.ExportDeckButtonActions();
        Deactivate();
    }

    public void Settings_DeleteDeck()
    {
        if (editDeckController) editDeckController.Settings_DeleteDeck();
        else if (deckPanel) deckPanel.DeleteDeckButtonActions();

        Deactivate();
    }
}

/*
 * Backs the settings drawer for one deck on the deck select screen. OpenForDeck records the deck
 * and fills the shared modal drawer with the configured options. The public handlers then act on
 * that current deck. Most actions are handed to the HUBDeckSelectController from Initialize or to
 * its deck panel, while export goes through DeckExportToClipboard and a rename writes to the
 * player inventory directly. Initialize and a current deck must both be set before the handlers
 * run.
 */
using SharedSDKUtils;
using System.Collections.Generic;
using LANNOLIX.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Platform.Sdk;
using LANNOLIX.UI.Screens;

public class DeckSelectSettings : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField nameInput_offscreen;

    [SerializeField]
    private List<IconButtonModalOption.IconButtonSetupData> settingsOptions = new List<IconButtonModalOption.IconButtonSetupData>();

    /// <summary>
    /// Passed as the empty localization arguments when the header text is replaced.
    /// </summary>
    private readonly object[] emptyLocArgs = new object[0];

    private string oldName = "";

    private HUBDeckSelectController deckSelector;
    private DeckInfo currentDeck;

    [SerializeField]
    private DeckExportToClipboard exportToClipboard;

    /// <summary>
    /// Every screen here is built on the one generic modal drawer held by RainierManager.
    /// </summary>
    private ModalDrawerBuilder settingsBuilder
    {
        get
        {
            return RainierManager.instance.genericModalDrawer;
        }
    }

    public void Initialize(HUBDeckSelectController selector)
    {
        deckSelector = selector;
    }

    public void SetCurrentDeck(DeckInfo deck)
    {
        currentDeck = deck;
    }

    public void OpenForDeck(DeckInfo deck)
    {
        currentDeck = deck;
        settingsBuilder.SetupModalDrawer(deck.deckName, settingsOptions);
    }

    /// <summary>
    /// Maps a format to its display label; any other value gives an empty string.
    /// </summary>
    private string GetFormatName(DeckFormat format)
    {
        switch (format)
        {
            case DeckFormat.Theme:
                return "THEME";
            case DeckFormat.Standard:
                return "STANDARD 60";
            case DeckFormat.Expanded:
                return "EXPANDED 60";
            case DeckFormat.Speed:
                return "SPEED 40";
        }

        return "";
    }

    /// <summary>
    /// Wraps an action in a new button click event so that it can be passed to drawer button
    /// setups.
    /// </summary>
    private Button.ButtonClickedEvent GetEvt(UnityAction action)
    {
        Button.ButtonClickedEvent retVal = new Button.ButtonClickedEvent();
        retVal.AddListener(action);
        return retVal;
    }

    public void DeleteDeck()
    {
        deckSelector.GetDeckPanel().DeleteDeckButtonActions();
    }

    public void ChangeName()
    {
        deckSelector.GetDeckPanel().EditDeckNameButtonActions();
    }

    public void ToggleFavorite()
    {
    }

    public void NameStringUpdated(string updatedStr)
    {
        // The header shows "EDIT " followed by the name as it is typed.
        settingsBuilder.Drawer.UpdateHeaderText("EDIT " + updatedStr, "", emptyLocArgs);
    }

    public void NameStringSubmitted(string finalStr)
    {
        // Null or empty names are ignored and the old name is kept. Otherwise the deck is renamed
        // in place, saved to the inventory, the header is refreshed, and the list is redrawn.
        if (!string.IsNullOrEmpty(finalStr))
        {
            currentDeck.deckName = finalStr;
            PlayerInventoryManager.instance.UpdateDeckInInventory(currentDeck);
            NameStringUpdated(currentDeck.deckName);
            deckSelector.RefreshCurrentList();
        }
    }

    public void Duplicate()
    {
        // Unity's bool checks skip the call when the selector or its panel is missing or
        // destroyed.
        if (deckSelector)
        {
            DeckPanel_L selectorPanel = deckSelector.GetDeckPanel();
            if (selectorPanel)
            {
                selectorPanel.DuplicateDeckButtonActions();
            }
        }
    }

    /// <summary>
    /// Copies the deck's own export string straight to the clipboard, without the data load or
    /// popup that Export uses.
    /// </summary>
    public void GetInternalExport(string format = "standard")
    {
        LannoLixExtensions.CopyToClipboard(currentDeck.GetExportString(format));
    }

    public void Export()
    {
        if (exportToClipboard)
        {
            exportToClipboard.BeginExportDeckToClipboard(currentDeck);
        }
    }

    public void OpenValidateScreen()
    {
        // Validates the current deck against DeckValidationManager's current format.
        settingsBuilder.SetupModalDrawer("validate_deck", (object[])null, ModalDrawerHelper.GetDeckValidationDrawer(currentDeck, DeckValidationManager.instance.CurrentFormat));
    }

    public void OpenStatsScreen()
    {
        // The stats screen shows only a not-available message, with a back button that reopens
        // this deck's settings.
        settingsBuilder.SetupModalDrawer("deck_stats", GetGoBackClickSetup(), new List<ModalDrawerOption.ModalOptionSetupData>() { new SimpleMessageModalOption.SimpleMessageSetupData("deck_stats_not_available") });
    }

    public void OpenFormatChangeScreen()
    {
    }

    private BottomButtonSetup GetGoBackClickSetup()
    {
        // The back action runs OpenForDeck with whichever deck is current at the moment of the
        // click.
        return new BottomButtonSetup(true, "global_back", true, GetEvt(delegate { OpenForDeck(currentDeck); }));
    }

    /// <summary>
    /// Each of these setters changes the current deck's format through the selector.
    /// </summary>
    private void SetFormatToStandard()
    {
        deckSelector.UpdateFormatForDeck(currentDeck, DeckFormat.Standard);
    }

    private void SetFormatToExpanded()
    {
        deckSelector.UpdateFormatForDeck(currentDeck, DeckFormat.Expanded);
    }

    private void SetFormatToSpeed()
    {
        deckSelector.UpdateFormatForDeck(currentDeck, DeckFormat.Speed);
    }

    public void OpenDeckCustomizationScreen()
    {
        deckSelector.OpenCustomizationScreenForDeck(currentDeck);
    }

    private void ImportDeckFromClipboard()
    {
        DeckInfo importedDeck;
        // On a successful parse of the clipboard text, the deck is added to the selector's format
        // list and the list is redrawn. On failure nothing changes, and the error callback does
        // nothing.
        if(DeckInfo.TryImportDeckString(LannoLixUtils.GetClipboardString(), out importedDeck, type => {}))
        {
            deckSelector.AddDeckToFormatList(importedDeck);
            deckSelector.RefreshCurrentList();
        }
    }

    private void CreateEmptyStandardDeck()
    {
        // Uses the same path as the create-deck button in the deck list.
        deckSelector.CreateNewDeckButtonActions();
    }
}

/*
 * Telemetry event for a deck import that sends the import state and, for the three failure states
 * handled here, a readable fail reason. For invalid cards the reason lists each card's state with
 * either its raw import line or its card ID.
 */
using System.Text;
using LANNOLIX.Telemetry;
using UnityEngine;

public class DeckImportEvent : TelemetryEvent
{
    public override string Name { get { return "deck-import"; } }
    /// <summary>
    /// Shared by every instance and cleared before each use, so each reason starts with only
    /// "Invalid cards:".
    /// </summary>
    private static readonly StringBuilder failedCardsBuilder = new StringBuilder();

    public DeckImportEvent(DeckImportData.ImportedDeckInfo importedDeck)
    {
        Data["status"] = importedDeck.deckImportState.ToString();

        // Any other state sends only the status field.
        switch (importedDeck.deckImportState)
        {
            case DeckImportData.ImportedDeckInfo.DeckImportState.TOO_MANY_CARDS:
                Data["fail_reason"] = "Too many cards";
                break;
            case DeckImportData.ImportedDeckInfo.DeckImportState.NO_CARDS:
                Data["fail_reason"] = "No cards";
                break;
            case DeckImportData.ImportedDeckInfo.DeckImportState.INVALID_CARDS:
                failedCardsBuilder.Clear();
                failedCardsBuilder.Append("Invalid cards:");
                foreach (var importedCard in importedDeck.invalidCards)
                {
                    switch (importedCard.GetCardImportState())
                    {
                        // Energy-index and set-ID failures append the raw import line, quantity
                        // and not-found failures append the card ID, and any other card state is
                        // left out; each entry is a newline, the state, a colon and the value.
                        case DeckImportData.CardImportState.INVALID_ENERGY_INDEX:
                        case DeckImportData.CardImportState.INVALID_SET_ID:
                            failedCardsBuilder.Append('\n').Append(importedCard.GetCardImportState()).Append(':').Append(importedCard.ImportLine);
                            break;
                        case DeckImportData.CardImportState.INVALID_CARD_QUANTITY:
                        case DeckImportData.CardImportState.CARD_NOT_FOUND:
                            failedCardsBuilder.Append('\n').Append(importedCard.GetCardImportState()).Append(':').Append(importedCard.RainierCardID());
                            break;
                    }
                }
                Data["fail_reason"] = failedCardsBuilder.ToString();
                break;
        }
    }
}

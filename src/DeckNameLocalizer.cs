using RainierClientSDK.source.Inventory.Deck;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using System;
using LANNOLIX.Localization;

/// <summary>
/// Used to update pre-localization deck saving
/// </summary>
public class DeckNameLocalizer
{
    #region Private
    /// <summary>
    /// The constructor stores the array reference itself, so fixes are applied to the caller's
    /// DeckInfo objects.
    /// </summary>
    private readonly DeckInfo[] deckList;
    #endregion

    #region Public
    public DeckNameLocalizer(DeckInfo[] pDeckList)
    {
        deckList = pDeckList;
    }
    #endregion

    #region Public
    /// <summary>
    /// Sometimes a deck is saved with deck name LocalizationError - this updates the stored value to the provided deckDefinitionID
    /// </summary>
    /// <param name="localizationManager">Localization Manager</param>
    /// <param name="deckCollection">Deck Collection to save with</param>
    /// <returns>True if changes are made - false otherwise</returns>
    public bool CorrectCachedDeckCollectionNamesLocalization(LocalizationManager localizationManager, DeckCollection deckCollection)
    {
        // Skipped entirely when no localization manager is given, and then returns false.
        bool foundMissing = false;

        if (localizationManager)
        {
            // iterate over the list and update every deck whose name failed to localize
            foreach (DeckInfo deck in deckList)
            {
                // Only decks that have a definition ID can be renamed. The "(missing)" match
                // ignores case. A null deckName would throw here.
                if (!string.IsNullOrEmpty(deck.deckDefinitionID) && deck.deckName.ToLower().Contains("(missing)"))
                {
                    foundMissing = true;
                    deck.deckName = localizationManager.GetString(deck.deckDefinitionID);
                    // Each fixed deck is saved on its own, and save errors are ignored.
                    deckCollection.UpdateCollection(deck, (error) => { });
                }
            }
        }

        return foundMissing;
    }
    #endregion
}

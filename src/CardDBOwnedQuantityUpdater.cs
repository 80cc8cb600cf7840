using System.Collections.Generic;
using CardDatabase.DataAccess;
using Rainier.Commerce;
using RainierClientSDK.Inventory;

/// <summary>
/// Updates the owned card quantities in the card database from the inventory service cache
/// and keeps owned totals per archetype.
/// </summary>
[System.Serializable]
public class CardDBOwnedQuantityUpdater
{
    /// <summary>
    /// These dictionaries are static, so every instance shares the same owned-card state and the
    /// previous snapshot.
    /// </summary>
    private static Dictionary<string, int> prevCachedOwnedCards = new Dictionary<string, int>();
    private static Dictionary<string, int> currCachedOwnedCards = new Dictionary<string, int>();
    private static Dictionary<int, int>    ownedByArchetype     = new Dictionary<int, int>();

    
    //New method for most recent ownd 
    public void UpdateCardDatabaseOwnedCards()
    {
        UpdateOwnedCardsFromInventoryServiceCache();
    }

    // Way to dynamically get owned quntity by archetype rather than store it as new data
    // since we can get it whenever it's requested.
    // NOTE: Owned Quantities don't update in afre a Purchase until UpdateCardDatabaseOwnedCards is recalled after inventory refresh.
    public int GetOwnedQuantityForArchetype(int archetypeID)
    {
        int result;
        // Archetypes with no owned cards return 0.
        ownedByArchetype.TryGetValue(archetypeID, out result);
        return result;
    }

    //Updates the CardDataBase values
    private void UpdateOwnedCardsFromInventoryServiceCache()
    {
        // Populate the card database's cards with the format legal owned cards that have >= 1 copies
        currCachedOwnedCards.Clear();
        // The cache only lists cards with at least one copy. A card that drops to zero therefore
        // disappears from it instead of showing 0.
        InventoryService.GetCachedOwnedCards(ref currCachedOwnedCards);

        // Check to see if any cards changed from the previous value, specifically
        // if they go from 1 -> 0 copies
        foreach (var cachedCardPair in prevCachedOwnedCards)
        {
            // If a card from the previous owned set isn't present, it's a 1 -> 0, we need to reset
            if (!currCachedOwnedCards.ContainsKey(cachedCardPair.Key))
            {
                // Cards missing from the database are skipped, so they add nothing to the
                // archetype totals.
                var cardToReset = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cachedCardPair.Key);
                if (cardToReset != null)
                {
                    cardToReset.OwnedQuantity = 0;
                }
            }
        }

        //reset the cards quanity for owned by archetype
        ownedByArchetype.Clear();

        // Loop through the cached owned cards and set their values
        // in the CardDatabase
        foreach (var cachedCardPair in currCachedOwnedCards)
        {
            var matchedDbCard = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cachedCardPair.Key);
            if (matchedDbCard != null)
            {
                matchedDbCard.OwnedQuantity = cachedCardPair.Value;
                if (ownedByArchetype.ContainsKey(matchedDbCard.ArchetypeID))
                {
                    ownedByArchetype[matchedDbCard.ArchetypeID] += matchedDbCard.OwnedQuantity ;    
                }
                else
                {
                    ownedByArchetype.Add(matchedDbCard.ArchetypeID, matchedDbCard.OwnedQuantity);    
                }
            }
        }

        // Cache off the owned cards so that we can check for any "1 -> 0"
        // situations that we'd have to reset (when the player buys/trades cards/packs with other players externally)
        prevCachedOwnedCards.Clear();
        // The snapshot is copied rather than aliased, because currCachedOwnedCards is cleared on
        // the next update.
        foreach (var currCachedCard in currCachedOwnedCards)
        {
            prevCachedOwnedCards.Add(currCachedCard.Key, currCachedCard.Value);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Text;
using CardDatabase.DataAccess;
using JetBrains.Annotations;
using Rainier.Deck.DeckValidation;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using SharedSDKUtils.DeckValidation.Constraints;
using LANNOLIX;
using UnityEngine;
using MatchLogic;
using Rainier.Deck.DeckValidation;

/// <summary>
/// The working copy of a single user deck.
/// </summary>
public class DataRowDeck
{
    /// <summary>
    /// An IEnumerable representing the deck as a collection of ArchetypeDbCards
    /// </summary>
    public IEnumerable<ArchetypeDBCards> DeckStacks => dataDeck.Values;

    /// <summary>
    /// The SDK version of a user deck. Contains all of the information necessary to save the deck and send to the server.
    /// working copy of saved dataDeck
    /// </summary>
    public SharedSDKUtils.DeckInfo WorkingDeck { get; }

    /// <summary>
    /// The dictionary representing a deck in the builder at its core. All stacks map here.
    /// </summary>
    readonly Dictionary<int, ArchetypeDBCards> dataDeck = new Dictionary<int, ArchetypeDBCards>();

    /// <summary>
    /// Builds archetype stacks from the saved card map. Cards missing from the database are logged
    /// and skipped but stay in WorkingDeck.cards.
    /// </summary>
    public DataRowDeck(DeckInfo d)
    {
        WorkingDeck = d;

        dataDeck.Clear();

        // An empty deck gives no stacks. WorkingDeck is still kept as the backing data.
        if (d.cards.Count <= 0)
        {
            return;
        }

        dataDeck  = new Dictionary<int, ArchetypeDBCards>();
    
        foreach (var cardGuid in d.cards.Keys)
        {
            var dataRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardGuid);
            if (dataRow == null)
            {
                Debug.LogError("Queried row returned NULL for key: " + cardGuid);
                continue;
            }

            //deck already has archetype, add to stack
            if (dataDeck.ContainsKey(dataRow.ArchetypeID))
            {
                // Different printings that share an ArchetypeID are grouped into one stack.
                dataDeck[dataRow.ArchetypeID].AddCard(dataRow);
            }
            else
            {
                dataDeck.Add(dataRow.ArchetypeID,
                    new ArchetypeDBCards(dataRow, WorkingDeck));
            }
        }
    }

    /// <summary>
    /// Returns a string representing the deck in Card Name + Deck Quantity format. (&lt;4&gt; &lt;Name of card&gt;, etc)
    /// </summary>
    /// <returns></returns>
    public string GetFormattedDeckListString()
    {
        var sb = new StringBuilder();

        sb.Append(WorkingDeck.deckName).AppendLine("-----------------------------").AppendLine();

        foreach (var cardStack in DeckStacks)
        {
            foreach (var curCard in cardStack.Cards)
            {
                // Each line reads as quantity, English name, then ID in brackets, for example "4
                // Name (id)".
                sb.AppendLine($"{UniqueCardCount(curCard.CardID)}  {curCard.EnglishCardName} ({curCard.CardID})");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Add a single copy of a CardDataRow to a Datadeck. Will silently try to add to an existing stack or otherwise create a new stack.
    /// </summary>
    /// <param name="cardToAdd"></param>
    public void AddCard(CardDataRow cardToAdd)
    {
        // A stack holds each distinct card row once. Copies are counted only in WorkingDeck.cards.
        if (dataDeck.ContainsKey(cardToAdd.ArchetypeID))
        {
            var archetypeCardStack = dataDeck[cardToAdd.ArchetypeID];
            //only add new card when unit not in stack yet
            if (!archetypeCardStack.HasCard(cardToAdd))
            {
                dataDeck[cardToAdd.ArchetypeID].AddCard(cardToAdd);
            }
        }
        else
        {
            dataDeck.Add(cardToAdd.ArchetypeID, new ArchetypeDBCards(cardToAdd, WorkingDeck));
        }

        var cardGuidToAdd = cardToAdd.CardID;
        if (WorkingDeck.cards.ContainsKey(cardGuidToAdd))
        {
            WorkingDeck.cards[cardGuidToAdd]++;
        }
        else
        {
            WorkingDeck.cards.Add(cardGuidToAdd, 1);
        }

        // Every change is pushed to the inventory at once, so the inventory always mirrors the
        // working deck.
        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(WorkingDeck);
    }

    /// <summary>
    /// Does nothing unless the card is in both the stack and the count map.
    /// </summary>
    public void RemoveCard(CardDataRow cardToRemove)
    {
        if (!dataDeck.ContainsKey(cardToRemove.ArchetypeID))
        {
            return;
        }

        if (!dataDeck[cardToRemove.ArchetypeID].HasCard(cardToRemove))
        {
            return;
        }

        if (!WorkingDeck.cards.ContainsKey(cardToRemove.CardID))
        {
            return;
        }

        WorkingDeck.cards[cardToRemove.CardID]--;
        
        //a card can exist in the ArchetypeCardStack multiple times, so we must remove the entire card object when it reaches 0
        if (WorkingDeck.cards[cardToRemove.CardID] <= 0)
        {
            //removes from ArchetypeCardStack -> IEnumerable<KVP<string, cardDatabase.CardDataRow>>
            dataDeck[cardToRemove.ArchetypeID].RemoveCard(cardToRemove);

            // An archetype stack with no copies left is dropped, so DeckStacks never shows empty
            // stacks.
            if (dataDeck[cardToRemove.ArchetypeID].TotalDeckQuantity() == 0)
            {
                dataDeck.Remove(cardToRemove.ArchetypeID);
            }

            WorkingDeck.cards.Remove(cardToRemove.CardID);
        }

        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(WorkingDeck);
    }

    /// <summary>
    /// Gets the total number of cards with the same name in a deck.
    /// </summary>
    /// <returns>The number of cards in the deck with the given name.</returns>
    public int NamedCardCount(string name)
    {
        // Counts by localized name with ordinal comparison, across all archetype stacks with that
        // name.
        var total = 0;
        foreach (var curCardStack in DeckStacks)
        {
            if (string.CompareOrdinal(curCardStack.LocalizedCardName(), name) == 0)
            {
                total += curCardStack.TotalDeckQuantity();
            }
        }

        return total;
    }

    /// <summary>
    /// Gets the total number of a cardGuid in a deck.
    /// </summary>
    /// <param name="cardGuid"></param>
    /// <returns>An int representing the number of occurances of a card in a deck.</returns>
    public int UniqueCardCount(string cardGuid)
    {
        if (!WorkingDeck.cards.ContainsKey(cardGuid))
        {
            return 0;
        }

        return WorkingDeck.cards[cardGuid];
    }

    /// <summary>
    /// Checks if a deck has room for another main (non-energy) card. 
    /// </summary>
    /// <returns>True if deck has spaces for another main card; false otherwise.</returns>
    public bool CanAddCard(CardDataRow cardData, string format = "standard")
    {
        var maxDeckSize = DeckValidationUtils.GetDeckSizeForFormat(format);
        // Building allows overfilling by 25% (int truncation). For 60 cards that gives 75, and the
        // check against the cap comes before every other rule.
        var overloadedDeckSize = maxDeckSize + (int)(maxDeckSize * 0.25f);
        var uniqueCardCount = WorkingDeck.size;
        if (uniqueCardCount >= overloadedDeckSize)
        {
            return false;
        }
        // Basic energy skips all copy limits and is only bound by the overload cap.
        if (cardData.GetCardCategory() == CardCategory.Energy && !cardData.IsSpecialEnergy())
        {
            return true;
        }
        // Prism Star limits by name, while V-Union and Radiant limit by card ID. Each allows one
        // copy.
        if (cardData.IsPrismStar() && NamedCardCount(cardData.LocalizedCardName) > 0)
        {
            return false;
        }
        if (cardData.IsVUnion() && UniqueCardCount(cardData.CardID) > 0)
        {
            return false;
        }
        if (cardData.IsRadiant() && UniqueCardCount(cardData.CardID) > 0)
        {
            return false;
        }

        // The speed format skips the four-per-name rule.
        if (format.ToLower() == "speed")
        {
            return true;
        }

        // At most four copies across every version that shares a localized name.
        return NamedCardCount(cardData.LocalizedCardName) < 4;
    }

    [Pure]
    public bool IsValid(string format)
    {
        return DeckValidationUtils.ValidateDeck(WorkingDeck, format, out _);
    }

    //Needed to validate for all deck formats when making a change to current deck format.
    public void UpdateWorkingDeckValidity()
    {
        WorkingDeck.SetValid(valid: IsValid(DeckFormat.Standard.ToString().ToLower()), GameMode.Standard);
        WorkingDeck.SetValid(valid: IsValid(DeckFormat.Expanded.ToString().ToLower()), GameMode.Expanded);
    }

    async void ClearActiveDeckAsync (GameMode gameMode) 
    {
        await RainierClientSDK.source.Player.Player.SetActiveDeckAsync(gameMode, "",  (ErrorResponse response) =>
        {
            
        });        
    }
}

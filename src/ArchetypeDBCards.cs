/*
 * Groups card rows that share one archetype ID, keyed by card ID, around a base card that supplies
 * the archetype's names, set, stage and other display data. Callers seed it with one card and grow
 * it through AddCard or AddMissingArchetypes. They then read the rows through Cards in the order
 * chosen by SetSortOrder. Deck counts come from an optional DeckInfo given at construction, and
 * owned counts come from each row or, for the whole archetype, from the player inventory manager.
 * Being a struct, its copies share one dictionary but each keeps its own sort order.
 */
using CardDatabase.DataAccess;
using SharedSDKUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public struct ArchetypeDBCards
{
    /// <summary>
    /// Holds the starting card from construction on unless it is removed, and no row from another
    /// archetype because AddCard rejects those.
    /// </summary>
    private readonly Dictionary<string, CardDataRow> dbCardsByCardId;
    private readonly DeckInfo workingDeck;
    private readonly CardDataRow baseCard;
    /// <summary>
    /// Per-copy state: calling SetSortOrder on a copy of this struct leaves the original's order
    /// unchanged.
    /// </summary>
    private ArchetypeSortOrder currSort;
    public int archetypeId { get; }
    /// <summary>
    /// Only a default-initialized value can be true here, because the constructor sets both
    /// readonly fields; most accessors call CheckDefault and throw in that case.
    /// </summary>
    public bool IsDefault { get { return baseCard == null || dbCardsByCardId == null; } }
    public bool HasCards => !IsDefault && dbCardsByCardId != null && dbCardsByCardId.Count > 0;
    /// <summary>
    /// Lazy iterator: nothing is sorted until enumeration starts, and the struct is copied when
    /// Cards is read, so a later SetSortOrder does not change a sequence already obtained. Each
    /// pass re-sorts the values, and LINQ ordering is stable, so ties keep dictionary order.
    /// </summary>
    public IEnumerable<CardDataRow> Cards
    {
        get
        {
            IEnumerable<CardDataRow> result;
            switch (currSort)
            {
                case ArchetypeSortOrder.RARITY_OWNED_ONLY: 
                result = dbCardsByCardId.Values.OrderBy(e => e.RaritySortValue);
                foreach (CardDataRow card in result)
                    if (card.OwnedQuantity > 0)
                        yield return card;
                yield break;
                case ArchetypeSortOrder.RARITY_UNOWNED_ONLY:
                result = dbCardsByCardId.Values.OrderBy(e => e.RaritySortValue);
                foreach (CardDataRow card in result)
                    if (card.OwnedQuantity == 0)
                        yield return card;
                yield break;
                case ArchetypeSortOrder.RARITY_REVERSED:
                result = dbCardsByCardId.Values.OrderByDescending(e => e.RaritySortValue);
                foreach (CardDataRow card in result)
                    yield return card;
                yield break;
                case ArchetypeSortOrder.RARITY_REVERSED_OWNED_ONLY:
                result = dbCardsByCardId.Values.OrderByDescending(e => e.RaritySortValue);
                foreach (CardDataRow card in result)
                    if (card.OwnedQuantity > 0)
                        yield return card;
                yield break;
                case ArchetypeSortOrder.RARITY_REVERSED_UNOWNED_ONLY:
                result = dbCardsByCardId.Values.OrderByDescending(e => e.RaritySortValue);
                foreach (CardDataRow card in result)
                    if (card.OwnedQuantity == 0)
                        yield return card;
                yield break;
                // OWNED_RARITY_* put owned cards first (highest quantity first), then rarity.
                case ArchetypeSortOrder.OWNED_RARITY_UNOWNED:
                foreach (CardDataRow card in dbCardsByCardId.Values.OrderByDescending(e => e.OwnedQuantity).ThenBy(e => e.RaritySortValue))
                    yield return card;
                yield break;
                case ArchetypeSortOrder.OWNED_RARITY_OWNED_ONLY:
                foreach (CardDataRow card in dbCardsByCardId.Values.Where(e => e.OwnedQuantity > 0).OrderByDescending(e => e.OwnedQuantity).ThenBy(e => e.RaritySortValue))
                    yield return card;
                yield break;
                case ArchetypeSortOrder.OWNED_RARITY_UNOWNED_ONLY:
                // The owned-quantity key is dropped since every remaining row has quantity 0,
                // which leaves plain rarity order.
                foreach (CardDataRow card in dbCardsByCardId.Values.Where(e => e.OwnedQuantity == 0).OrderBy(e => e.RaritySortValue))
                    yield return card;
                yield break;
                case ArchetypeSortOrder.RARITY_OWNED_UNOWNED:
                // Within one rarity owned cards come first, because true sorts after false and
                // this key is descending; two equal-rarity cards with quantities 0 and 3 come out
                // as the 3 then the 0.
                foreach (CardDataRow card in dbCardsByCardId.Values.OrderBy(e => e.RaritySortValue).ThenByDescending(e => e.OwnedQuantity > 0))
                    yield return card;
                yield break;
                case ArchetypeSortOrder.CARD_NUMBER:
                result = dbCardsByCardId.Values.OrderBy(e => e.CardNumber);
                foreach (CardDataRow card in result)
                    yield return card;
                yield break;
                // Covers RARITY, the order set by the constructor.
                default:
                result = dbCardsByCardId.Values.OrderBy(e => e.RaritySortValue);
                foreach (CardDataRow card in result)
                    yield return card;
                yield break;
            }
        } 
    }
    /// <summary>
    /// Fixes the archetype ID from the starting card; deck may be null, in which case every deck
    /// count below reads 0.
    /// </summary>
    public ArchetypeDBCards(CardDataRow startingCard, DeckInfo deck = null)
    {
        if (startingCard == null)
        {
            throw new InvalidOperationException("Parameter 'startingCard' can not be null when constructing this object.");
        }

        baseCard = startingCard;
        workingDeck = deck;
        archetypeId = startingCard.ArchetypeID;
        dbCardsByCardId = new Dictionary<string, CardDataRow> { { startingCard.CardID, startingCard } };
        currSort = ArchetypeSortOrder.RARITY;
    }
    public void SetSortOrder(ArchetypeSortOrder order)
    {
        currSort = order;
    }

    public void AddCard(CardDataRow cardToAdd)
    {
        if (cardToAdd == null)
        {
            throw new InvalidOperationException("Parameter 'cardToAdd' can not be null.");
        }

        // Keeps the one-archetype rule; a row whose CardID is already held is ignored, so the
        // first row added for an ID stays.
        if (cardToAdd.ArchetypeID != archetypeId)
        {
            throw new InvalidOperationException("Can't add card to this archetype collection. archetypeIds do not match.");
        }

        if (!dbCardsByCardId.ContainsKey(cardToAdd.CardID))
        {
            dbCardsByCardId.Add(cardToAdd.CardID, cardToAdd);
        }
    }
    public void RemoveCard(CardDataRow cardToRemove)
    {
        if (cardToRemove == null)
        {
            throw new InvalidOperationException("Parameter 'cardToRemove' can not be null");
        }

        if (cardToRemove.ArchetypeID != archetypeId)
        {
            throw new InvalidOperationException("Can't remove card from this archetype collection. archetypeIds do not match.");
        }

        // Removing an absent card does nothing; removing the starting card leaves baseCard set, so
        // the name and set accessors still answer from it.
        if (dbCardsByCardId.ContainsKey(cardToRemove.CardID))
        {
            dbCardsByCardId.Remove(cardToRemove.CardID);
        }
    }

    public bool HasCard(CardDataRow card)
    {
        return card != null && dbCardsByCardId.ContainsKey(card.CardID);
    }

    public string LocalizedCardName()
    {
        CheckDefault();
        return this.baseCard.LocalizedCardName;
    }

    public string EnglishCardName()
    {
        CheckDefault();
        return this.baseCard.EnglishCardName;
    }

    public string BaseCardId()
    {
        CheckDefault();
        return this.baseCard.CardID;
    }

    public CardCategory CardCategory()
    {
        CheckDefault();
        return this.baseCard.GetCardCategory();
    }

    public int EnergySortIndex()
    {
        CheckDefault();
        return this.baseCard.EnergySortIndex;
    }

    public string SetID()
    {
        CheckDefault();
        return this.baseCard.CardSetID;
    }

    public int CardNumber()
    {
        CheckDefault();
        return this.baseCard.CardNumber;
    }

    public string BaseEvolution()
    {
        CheckDefault();
        return this.baseCard.BaseEvolution;
    }

    public FormatFlags CardFormat()
    {
        CheckDefault();
        return this.baseCard.CardFormat;
    }

    public FormatFlags Stage()
    {
        CheckDefault();
        return (FormatFlags)this.baseCard.CardStage;
    }

    public int TrainerType()
    {
        CheckDefault();
        return this.baseCard.GetTrainerType();
    }


    public int TotalDeckQuantity()
    {
        if (IsDefault)
        {
            return 0;
        }


        if (workingDeck == null)
        {
            return 0;
        }

        // Sums deck counts over the held card IDs; a deck of A:2, B:1, C:4 with A and B held gives
        // 3.
        int totalDeckQuantity = 0;
        foreach (var cardId in dbCardsByCardId.Keys)
        {
            if (workingDeck.cards.ContainsKey(cardId))
                totalDeckQuantity += workingDeck.cards[cardId];
        }

        return totalDeckQuantity;
    }

    public int TotalDeckQuantityForSpecificCard(string cardId)
    {
        int totalQuantity = 0;
        if (IsDefault || workingDeck == null)
            return totalQuantity;

        if (workingDeck.cards.ContainsKey(cardId))
            return workingDeck.cards[cardId];

        return totalQuantity;
    }

    public int RelativeDeckQuantity()
    {
        // Owned minus in-deck for the archetype, so 4 owned and 3 in the deck gives 1; the result
        // goes negative when the deck holds more than the owned total.
        return this.TotalOwnedQuantity() - this.TotalDeckQuantity();
    }

    public int RelativeDeckQuantityForSpecificCard(string cardId)
    {
        // A cardId not held here counts as 0 owned while its deck count is still read, so a deck
        // holding 2 of it gives -2.
        return this.TotalOwnedQuantityForSpecificCard(cardId) - this.TotalDeckQuantityForSpecificCard(cardId);
    }

    public int DeckQuantityForCard(CardDataRow card)
    {
        if (card == null)
        {
            throw new InvalidOperationException("Trying to get deck quantity for card but card is null.");
        }

        if (IsDefault || workingDeck == null)
        {
            return 0;
        }

        if (!workingDeck.cards.ContainsKey(card.CardID))
        {
            return 0;
        }

        return workingDeck.cards[card.CardID];
    }

    public int DeckQuantityForCard()
    {
        return DeckQuantityForCard(baseCard);
    }

    public int QuantityForCard()
    {
        // Unlike the other base-card accessors this skips CheckDefault, so on a default value it
        // throws NullReferenceException rather than InvalidOperationException.
        return this.baseCard.OwnedQuantity;
    }

    public int TotalOwnedQuantity()
    {
        if (!IsDefault)
        {
            // Archetype-wide figure from the inventory manager, not a sum of the held rows'
            // OwnedQuantity.
            return ManagerSingleton<PlayerInventoryManager>.instance.DBOwnedQuantityUpdater.GetOwnedQuantityForArchetype(archetypeId);
        }

        return 0;
    }

    public int TotalOwnedQuantityForSpecificCard(string cardId)
    {
        CardDataRow card;

        if (!IsDefault && dbCardsByCardId.TryGetValue(cardId, out card))
        {
            return card.OwnedQuantity;
        }

        return 0;
    }

    /// <summary>
    /// Walks Cards in the current sort order and returns the first card in the deck; with
    /// requireAvailable such a card counts only if more are owned than are in the deck. Failing
    /// that it returns the first owned card seen, then the first card overall. Example with
    /// requireAvailable: A (deck 2, owned 2) is skipped, B (deck 0, owned 1) is remembered, C (deck
    /// 1, owned 3) is returned.
    /// </summary>
    public CardDataRow GetPreferredDisplayCard(bool requireAvailable = false)
    {
        CheckDefault();

        CardDataRow availableCard = null;

        foreach (CardDataRow row in Cards)
        {
            int totalDeckQuantity = this.TotalDeckQuantityForSpecificCard(row.CardID);
            int totalOwnedQuantity = this.TotalOwnedQuantityForSpecificCard(row.CardID);
            if (totalDeckQuantity > 0 )
            {
                // A skipped in-deck card is never taken as the owned fallback, because continue
                // bypasses that check.
                if (requireAvailable && totalOwnedQuantity <= totalDeckQuantity)
                    continue;

                return row;
            }

            if(availableCard == null && totalOwnedQuantity > 0)
            {
                availableCard = row;
            }
        }

        if (availableCard != null)
            return availableCard;

        // If RemoveCard has emptied the dictionary, First throws InvalidOperationException.
        return Cards.First();
    }

    private void CheckDefault()
    {
        if (this.IsDefault)
        {
            throw new InvalidOperationException("Trying to access data on ArchetypeDBCards but there are no cards.");
        }
    }

    /// <summary>
    /// Adds to the shared dictionary, so every copy of this struct sees the new rows. Rows the
    /// query returns again are dropped by AddCard's duplicate check, which matters when an
    /// owned-only sort leaves some held cards out of the exclusion list.
    /// </summary>
    public void AddMissingArchetypes()
    {
        IEnumerable<CardDataRow> missingArchetypes = GetMissingArchetypes();
        foreach(CardDataRow unownedCard in missingArchetypes)
        {
            AddCard(unownedCard);
        }
    }

    #region Data Validation


    /// <summary>
    /// Shared by all instances and cleared on each call, so the filter is rebuilt from scratch
    /// every time.
    /// </summary>
    private static readonly StringBuilder archetypesQueryBuilder = new StringBuilder();
    /// <summary>
    /// Returns a collection of CardDataRows that are missing from the dbCardsByCardId
    /// dictionary.
    /// </summary>
    private IEnumerable<CardDataRow> GetMissingArchetypes()
    {
        archetypesQueryBuilder.Clear();
        // Builds a filter of the form [archetypeId] = N AND [cardId] not in (...); with no held
        // cards only the archetype clause is sent.
        archetypesQueryBuilder.Append("[archetypeId] = ").Append(archetypeId);

        if (HasCards)
        {
            archetypesQueryBuilder.Append(" AND [cardId] not in (");
            // The list follows Cards, so the current sort's owned or unowned filter decides which
            // held IDs are excluded.
            using (IEnumerator<CardDataRow> etor = Cards.GetEnumerator())
            {
                bool done = false;
                do
                {
                    done = !etor.MoveNext();
                    CardDataRow current = etor.Current;
                    // Single quotes inside an ID are doubled so each value stays one quoted
                    // literal, e.g. X'Y is written as 'X''Y'.
                    archetypesQueryBuilder.Append('\'').Append(current?.CardID?.Replace("'", "''")).Append('\'');

                    if (!done) archetypesQueryBuilder.Append(',');
                } while (!done);
            }

            archetypesQueryBuilder.Append(')');
        }

        return ManagerSingleton<CardDatabaseManager>.instance.Select(archetypesQueryBuilder.ToString(), false);

    }

    #endregion


    /// <summary>
    /// Order keys read by Cards; names ending in OWNED_ONLY or UNOWNED_ONLY also keep only rows
    /// whose OwnedQuantity is above 0 or equal to 0.
    /// </summary>
    public enum ArchetypeSortOrder
    {
        RARITY,
        RARITY_OWNED_ONLY,
        RARITY_UNOWNED_ONLY,
        RARITY_REVERSED,
        RARITY_REVERSED_OWNED_ONLY,
        RARITY_REVERSED_UNOWNED_ONLY,
        CARD_NUMBER,
        OWNED_RARITY_UNOWNED,
        RARITY_OWNED_UNOWNED,
        OWNED_RARITY_OWNED_ONLY,
        OWNED_RARITY_UNOWNED_ONLY
    }

}

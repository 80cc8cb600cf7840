// Stand-in for the shared SDK library: checks a deck against a format's rules, the card database and the owned cards.
using System.Collections.Generic;
using System.Linq;
using CardDatabase.DataAccess;
using SharedLogicUtils.Config;

namespace SharedSDKUtils.DeckValidation
{
    public static class DeckValidationService
    {
        public enum DeckValidState
        {
            VALID,
            DECK_NOT_ENOUGH_CARDS,
            DECK_TOO_MANY_CARDS,
            DECK_TOO_MANY_ONE_CARD,
            DECK_NO_BASIC,
            CARD_NOT_ALLOWED,
            BANNED_IN_FORMAT,
            INVALID_CARD_GROUPS,
            INVALID_FORMAT,
            CARD_NOT_OWNED
        }

        public struct DeckErrorEntry
        {
            public DeckValidState error;
            public string cardID;
        }

        public struct DeckValidPackage
        {
            public DeckErrorEntry[] entries;

            public bool isValid => entries != null && entries.Length == 0;

            public bool hasError(DeckValidState state) => entries != null && entries.Any(e => e.error == state);
        }

        public static DeckValidPackage ValidateDeck(RulesFormat rules, Dictionary<string, int> ownedCards, DeckInfo deck,
            IQueryableCardDatabase cardDatabase, IConfigLoader configLoader)
        {
            var errors = Check(rules, deck, cardDatabase);
            foreach (var card in deck.cards)
            {
                if (!ownedCards.TryGetValue(card.Key, out int owned) || owned < card.Value)
                {
                    errors.Add(new DeckErrorEntry { error = DeckValidState.CARD_NOT_OWNED, cardID = card.Key });
                }
            }
            return new DeckValidPackage { entries = errors.ToArray() };
        }

        public static DeckValidPackage ValidateDeckIgnoreUnowned(RulesFormat rules, DeckInfo deck,
            IQueryableCardDatabase cardDatabase, IConfigLoader configLoader)
        {
            return new DeckValidPackage { entries = Check(rules, deck, cardDatabase).ToArray() };
        }

        private static List<DeckErrorEntry> Check(RulesFormat rules, DeckInfo deck, IQueryableCardDatabase cardDatabase)
        {
            var errors = new List<DeckErrorEntry>();
            void Add(DeckValidState state, string cardId = null) => errors.Add(new DeckErrorEntry { error = state, cardID = cardId });

            if (rules == null || rules.deckRules == null || rules.deckRules.Count == 0)
            {
                Add(DeckValidState.INVALID_FORMAT);
                return errors;
            }

            var rows = new Dictionary<string, CardDataRow>();
            foreach (var id in deck.cards.Keys)
            {
                var row = cardDatabase.GetCardById(id);
                if (row == null)
                {
                    Add(DeckValidState.CARD_NOT_ALLOWED, id);
                    continue;
                }
                rows[id] = row;
                if (!string.IsNullOrEmpty(rules.validCardsForFormatQuery) && !rules.Matches(rules.validCardsForFormatQuery, row))
                {
                    Add(DeckValidState.CARD_NOT_ALLOWED, id);
                }
            }

            IEnumerable<KeyValuePair<string, int>> Matching(string query) =>
                deck.cards.Where(c => rows.ContainsKey(c.Key) && (string.IsNullOrEmpty(query) || rules.Matches(query, rows[c.Key])));

            foreach (var rule in rules.deckRules)
            {
                switch (rule.ruleLocID)
                {
                    case "size_rule":
                        if (deck.size < rule.count) Add(DeckValidState.DECK_NOT_ENOUGH_CARDS);
                        else if (deck.size > rule.count) Add(DeckValidState.DECK_TOO_MANY_CARDS);
                        break;
                    case "card_count_rule":
                        foreach (var byName in Matching(rule.query).GroupBy(c => rows[c.Key].EnglishCardName))
                        {
                            if (byName.Sum(c => c.Value) > rule.count) Add(DeckValidState.DECK_TOO_MANY_ONE_CARD, byName.First().Key);
                        }
                        break;
                    case "basic_rule":
                        if (Matching(rule.query).Sum(c => c.Value) < rule.count) Add(DeckValidState.DECK_NO_BASIC);
                        break;
                }
            }
            return errors;
        }
    }
}

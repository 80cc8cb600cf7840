/*
 * Caches deck-format rules fetched from the services config and answers card, deck and format
 * questions from that cache. GetRulesAsync must have cached a format before the other methods can
 * use it. Until then they return false, null or -1 for that format. The cache is one static
 * dictionary with case-insensitive keys, shared by every caller and emptied only by ClearCache.
 * Deck validation combines the cached rules with cached owned-card counts, the card database and
 * the config loader.
 */
using System;
using System.Collections.Generic;

using CardDatabase.DataAccess;
using SharedSDKUtils;
using SharedLogicUtils.Services;
using SharedLogicUtils.DataTypes;
using System.Threading.Tasks;
using SharedSDKUtils.DeckValidation;
using RainierClientSDK.Inventory;
using SharedLogicUtils.source.DeckValidation;
using static SharedSDKUtils.DeckValidation.DeckValidationService;

namespace Rainier.Deck.DeckValidation {
    public static class DeckValidationUtils {
        private const string RULES_KEY = "rules",
                             SIZE_RULE_LOC_ID = "size_rule",
                             CARD_COUNT_RULE_LOC_ID = "card_count_rule";

        /// <summary>
        /// Case-insensitive keys let a DeckFormat enum name and a lowercase format string reach the
        /// same entry.
        /// </summary>
        private static readonly Dictionary<string, RulesFormat> rulesCache =
            new Dictionary<string, RulesFormat>(StringComparer.OrdinalIgnoreCase);

        public static void ClearCache() {
            rulesCache.Clear();
        }

        public static async Task<RulesFormat> GetRulesAsync(
            DeckFormat format, IRulesDocIdProvider rulesDocIdProvider) {
            string formatStr = format.ToString();
            RulesFormat ret;
            // Only a cache miss fetches. A hit goes straight to the lookup at the end.
            if (!rulesCache.ContainsKey(formatStr)) {
                string ruleDocId = rulesDocIdProvider.GetRuleDocId(format);

                // A format with no rule document returns null and caches nothing, so the next call
                // asks the provider again.
                if (ruleDocId == null) {
                    return null;
                }

                // The empty callback ignores fetch errors. A null result skips caching, so the
                // final lookup returns null.
                RulesFormat rulesFormat = await ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader().GetValueAsync<RulesFormat>(ruleDocId, RULES_KEY, (ErrorResponse response) => { });
                if (rulesFormat != null) //only cache a valid result
                {
                    // A result is rejected when its format differs from the one requested or it
                    // has no deck rules. The caller then gets a new Dev-format object, and the
                    // next call fetches again.
                    if (format != rulesFormat.format ||
                        rulesFormat.deckRules == null ||
                        rulesFormat.deckRules.Count == 0) {
                        // "incomplete" rules result, don't cache and return an empty (not null) RulesFormat 
                        return new RulesFormat { format = DeckFormat.Dev };
                    }

                    rulesCache.Add(formatStr, rulesFormat); //only need to cache rules for formats that have rules
                }
            }

            // Gives the cached rules, or null when the fetch produced null.
            rulesCache.TryGetValue(formatStr, out ret);
            return ret;
        }

        /// <summary>
        /// Returns the dictionary's live Values view, so it reflects rules cached later and
        /// ClearCache.
        /// </summary>
        public static IEnumerable<RulesFormat> CachedRules() {
            return rulesCache.Values;
        }

        public static bool IsCardValidForFormat(string format, CardDataRow card) {
            if (card == null) {
                throw new ArgumentNullException("card");
            } else if (format == null) {
                throw new ArgumentNullException("format");
            }

            // An uncached format makes every card invalid instead of throwing.
            if (!rulesCache.ContainsKey(format)) {
                return false;
            }

            RulesFormat ruleFormat = rulesCache[format];
            try {
                return ruleFormat.IsCardValidForFormat(card);
            } catch (InvalidOperationException) {// No defined validity and query for this format
                return false;
            }
        }

        public static string GetFormatValidityQuery(string format) {
            if (!rulesCache.ContainsKey(format)) {
                return null;
            }

            return rulesCache[format].validCardsForFormatQuery;
        }

        // returns true if the deck has zero errors
        public static bool ValidateDeck(DeckInfo deck, string format, out DeckValidationService.DeckValidPackage errors) {
            RulesFormat rules;
            // With no cached rules, errors is an empty package and the deck counts as invalid.
            if (!rulesCache.TryGetValue(format, out rules)) {
                errors = new DeckValidationService.DeckValidPackage();
                return false;
            }

            // Get a mapping of owned cards to the number of copies owned.
            var ownedCards = new Dictionary<string, int>();
            InventoryService.GetCachedOwnedCards(ref ownedCards);
            try {
                errors = DeckValidationService.ValidateDeck(rules, ownedCards, deck, ManagerSingleton<CardDatabaseManager>.instance.cardDatabase, ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader());
                // A deck is valid only when the package has no entries. Because an exception also
                // yields an empty package with false, an empty errors package alone does not mean
                // the deck passed.
                return errors.entries.Length == 0;
            } catch (Exception) {
                // Can't validate at this point, return false.
                errors = new DeckValidationService.DeckValidPackage();
                return false;
            }
        }

        public static bool ValidateDeckIgnoreUnowned(DeckInfo deck) {
            // Takes the format currently selected in DeckValidationManager, and unlike
            // ValidateDeck does not gather owned-card counts.
            string format = ManagerSingleton<DeckValidationManager>.instance.CurrentFormat;
            RulesFormat rules;
            if (!rulesCache.TryGetValue(format, out rules)) { // No Validation Rules for the current format.
                return false;
            }

            return DeckValidationService.ValidateDeckIgnoreUnowned(rules, deck, ManagerSingleton<CardDatabaseManager>.instance.cardDatabase, ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader()).entries.Length == 0;
        }

        /// <summary>
        /// Returns the count of the first rule whose ruleLocID is size_rule. For example, a cached
        /// format with such a rule of count 40 returns 40. It returns -1 when the format is
        /// uncached or has no such rule.
        /// </summary>
        public static int GetDeckSizeForFormat(string format) {
            // A null format throws here, unlike the -1 returned for an unknown one.
            format = format.ToLower();
            RulesFormat rules;
            if (!rulesCache.TryGetValue(format, out rules)) {
                return -1; // No Validation Rules for the current format.
            }

            foreach (DeckRule rule in rules.deckRules) {
                if (rule.ruleLocID == SIZE_RULE_LOC_ID) {
                    return rule.count;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same lookup as GetDeckSizeForFormat but for the first card_count_rule, with the same -1
        /// results and null behaviour.
        /// </summary>
        public static int GetMaxNamedCardCount(string format) {
            format = format.ToLower();
            RulesFormat rules;
            if (!rulesCache.TryGetValue(format, out rules)) {
                return -1; // No Validation Rules for the current format.
            }

            foreach (DeckRule rule in rules.deckRules) {
                if (rule.ruleLocID == CARD_COUNT_RULE_LOC_ID) {
                    return rule.count;
                }
            }

            return -1;
        }
    }
}

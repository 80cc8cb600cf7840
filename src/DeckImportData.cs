/*
 * Converts between pasted deck-list text and the game's card dictionaries, using patterns, limits
 * and mappings read from JSON config. TryImportDeck splits the text into lines, turns each
 * matching line into an ImportedCard, validates every card and checks the total against
 * numCardsLimit; only then does it ask the caller for a DeckInfo to fill. Export goes the other
 * way: each dictionary entry becomes an ExportedCard that looks up its database row and maps the
 * internal set id back to its external one. The cards are then printed per category with localized
 * headers and a total. Both directions use static builders and mappings, so they rely on each call
 * finishing before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CardDatabase.DataAccess;
using Newtonsoft.Json;
using Rainier.Deck.DeckValidation;
using SharedSDKUtils;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Localization;
using UnityEngine;

[Serializable]
public class DeckImportData {
    /// <summary>
    /// Shared by every ImportedCard: RainierCardID clears and refills it on each call and copies
    /// the result out with ToString.
    /// </summary>
    [NonSerialized, JsonIgnore]
    private static StringBuilder cardIDBuilder = new StringBuilder();
    /// <summary>
    /// Reused across exports; ExportCardsToText clears it first, so each call returns only its own
    /// text.
    /// </summary>
    [NonSerialized, JsonIgnore]
    private static StringBuilder exportTextBuilder = new StringBuilder();

    /// <summary>
    /// Upper bound on the summed quantity of one import; a total exactly equal to it is still
    /// accepted.
    /// </summary>
    [JsonProperty]
    private int numCardsLimit;

    /// <summary>
    /// Any line not matching this pattern is dropped before card parsing.
    /// </summary>
    [JsonProperty]
    private string cardLinePattern;

    /// <summary>
    /// Tried first on each kept line; a match is treated as a non-basic-energy card.
    /// </summary>
    [JsonProperty]
    private string nonBasicEnergyCapturePattern;
    
    /// <summary>
    /// Tried only when the non-basic pattern fails; a match becomes a basic energy card keyed by
    /// its energyIndex group.
    /// </summary>
    [JsonProperty]
    private string energyCapturePattern;
    
    /// <summary>
    /// Maps external set ids to internal ones. Because it is static, the nested card types read it
    /// without an instance, and every DeckImportData instance sees the same values.
    /// </summary>
    [JsonProperty]
    private static Dictionary<string, string> setIdMappings;
    
    /// <summary>
    /// Maps an energy index from an import line directly to a complete internal card id.
    /// </summary>
    [JsonProperty]
    private static Dictionary<string, string> energyNameMappings;

    /// <summary>
    /// Pattern run on internal card ids during export; its setId and cardNum groups give the set
    /// and the number.
    /// </summary>
    [JsonProperty]
    private static string internalCardIDCapture;

    /// <summary>
    /// Result of TryImportDeck: deckInfo is set only for VALID_IMPORTED, and invalidCards only for
    /// INVALID_CARDS.
    /// </summary>
    public struct ImportedDeckInfo {
        public enum DeckImportState {
            VALID_IMPORTED,
            TOO_MANY_CARDS,
            NO_CARDS,
            INVALID_CARDS
        }
        
        public DeckImportState deckImportState;
        public DeckInfo deckInfo;
        public List<ImportedCard> invalidCards;
    }
    
    /// <summary>
    /// Wraps one regex match of an import line. A named group the pattern lacks reads as an empty
    /// string, which then fails the quantity parse or counts as no phFlag.
    /// </summary>
    public class ImportedCard {
        private readonly Match match;
        private readonly bool isBasicEnergy;
        private string quantity => match.Groups["quantity"].Value;
        private string energyIndex => match.Groups["energyIndex"].Value;
        private string setId => match.Groups["setId"].Value;
        private string cardNumber => match.Groups["cardNumber"].Value;
        private string phFlag => match.Groups["phFlag"].Value;
        public string ImportLine => match.Value;

        private CardImportState importState;

        /// <summary>
        /// Throws on a null match, so every property can read match without a check.
        /// </summary>
        public ImportedCard(Match regexMatch, bool basicEnergy) {
            match = regexMatch ?? throw new InvalidOperationException("Constructing ImportedCard: regexMatch is null.");
            isBasicEnergy = basicEnergy;
        }

        /// <summary>
        /// Basic energy returns the mapped name as is. Other cards build the lowercased mapped set
        /// id, an underscore and the number, plus _ph when phFlag matched; for example, a set id
        /// mapped to "Abc" with number "12" and a phFlag gives "abc_12_ph". The dictionary lookups
        /// throw on an unknown key, so callers run this only once the keys are known to exist.
        /// </summary>
        public string RainierCardID() {
            cardIDBuilder.Clear();
            if (isBasicEnergy) {
                cardIDBuilder.Append(energyNameMappings[energyIndex]);
            }
            else {
                cardIDBuilder.Append(setIdMappings[setId].ToLower()).Append("_").Append(cardNumber);
                if (!string.IsNullOrEmpty(phFlag)) {
                    cardIDBuilder.Append("_ph");
                }
            }
            return cardIDBuilder.ToString();
        }

        /// <summary>
        /// int.Parse throws on non-numeric text; GetCardImportState rejects such quantities before
        /// any caller reaches this.
        /// </summary>
        public int Quantity() {
            return int.Parse(quantity);
        }

        /// <summary>
        /// Computes the state once and caches it in importState, whose default is NOT_VALIDATED.
        /// Basic energy needs only a known index and an integer quantity, with no zero or
        /// upper-limit check.
        /// </summary>
        public CardImportState GetCardImportState() {
            // already validated
            if (importState != CardImportState.NOT_VALIDATED) {
                return importState;
            }
            
            // generic card validation
            if (isBasicEnergy) {
                // check if specified energy index is valid
                if (!energyNameMappings.ContainsKey(energyIndex)) {
                    importState = CardImportState.INVALID_ENERGY_INDEX;
                } else if (!int.TryParse(quantity, out _)) {
                    // check if the card quantity is a valid integer
                    importState = CardImportState.INVALID_CARD_QUANTITY;
                }
            } else if (!setIdMappings.ContainsKey(setId)) { // check if set id exists
                importState = CardImportState.INVALID_SET_ID;
            }
            else { // verify named card
                // The set id is known to exist at this point, so the set lookup inside
                // RainierCardID cannot throw.
                CardDataRow cardEntry = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(RainierCardID());
                // does that card actually exist in DB
                if (cardEntry == null) {
                    importState = CardImportState.CARD_NOT_FOUND;
                } else {
                    if (!int.TryParse(quantity, out _)) {
                        importState = CardImportState.INVALID_CARD_QUANTITY;
                    } else {
                        // Non-special cards of the Energy category are valid at any integer
                        // quantity. Every other card fails at zero or above the named-card limit
                        // of the default DeckFormat; with a limit of 4, for example, a quantity of
                        // 5 fails.
                        if (!cardEntry.IsSpecialEnergy() 
                            && cardEntry.GetCardCategory() == CardCategory.Energy) {
                            importState = CardImportState.VALID_CARD;
                        }
                        else if (int.Parse(quantity) 
                            > DeckValidationUtils.GetMaxNamedCardCount(default(DeckFormat).ToString().ToLower()) 
                            || int.Parse(quantity) == 0) {
                            importState = CardImportState.INVALID_CARD_QUANTITY;
                        }
                    }
                }
            }
            
            // Any branch that set no failure state ends as VALID_CARD, and that result is cached
            // for later calls.
            importState = importState == CardImportState.NOT_VALIDATED 
                ? CardImportState.VALID_CARD : importState;
            
            return importState;
        }
    }

    /// <summary>
    /// Export view of one deck dictionary entry: its card id and quantity, its database row and its
    /// external set id.
    /// </summary>
    private struct ExportedCard {
        private readonly KeyValuePair<string, int> cardData;
        private readonly Match setIdAndCardNumMatch;
        public readonly CardDataRow dbCard;
        public readonly string setID;
        public int quantity => cardData.Value;
        public string cardId => cardData.Key;
        private string rainierSetId => setIdAndCardNumMatch.Groups["setId"].Value;
        public string cardNumber => setIdAndCardNumMatch.Groups["cardNum"].Value;

        /// <summary>
        /// dbCard and setID are set to null first because a struct constructor must assign every
        /// field before it can use a property such as cardId.
        /// </summary>
        public ExportedCard(KeyValuePair<string, int> card) {
            // init fields
            cardData = card;
            dbCard = null;
            setID = null;
            setIdAndCardNumMatch = Regex.Match(cardData.Key, internalCardIDCapture);
            dbCard = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardId);

            // get set id from rainier set id (try take from db if not available) 
            foreach (var mapping in setIdMappings) {
                if (string.Compare(rainierSetId, mapping.Value, StringComparison.OrdinalIgnoreCase) == 0) {
                    setID = mapping.Key;
                    break;
                }
            }

            // With no mapping, falls back to the database row's set id in lowercase, or to null
            // when the card is not in the database.
            if (setID == null) {
                string setIdToLower = dbCard?.CardSetID.ToLower();
                // take it from db
                setID = setIdToLower;
            }
        }
    }

    public enum CardImportState {
        NOT_VALIDATED = 0,
        VALID_CARD = 1,
        INVALID_CARD_QUANTITY = 2,
        INVALID_ENERGY_INDEX = 3,
        INVALID_SET_ID = 4,
        CARD_NOT_FOUND = 5,
    }

    /// <summary>
    /// Checks run in a fixed order: no parsed cards, then any invalid card, then the total
    /// quantity. createDeckCallback is called only for a fully valid import, and quantities are
    /// summed only after validation, so Quantity cannot throw here.
    /// </summary>
    public ImportedDeckInfo TryImportDeck(string importText, Func<DeckInfo> createDeckCallback) {
        if (createDeckCallback == null)
        {
            throw new InvalidOperationException($"Invalid call to {nameof(TryImportDeck)} because parameter 'createDeckCallback' is null");
        }

        // get splitted import text
        IEnumerable<string> splittedText = importText
            .Split(new[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries)
            .Where(e => Regex.Match(e, cardLinePattern).Success);

        // cards will be used to process imported cards
        List<ImportedCard> importedCards = new List<ImportedCard>();

        // get potential cards (lines)
        foreach (string splittedLine in splittedText) {
            // determine whether capture non basic energy or basic energy
            Match nonBasicCapture = Regex.Match(splittedLine, nonBasicEnergyCapturePattern);
            // Lines matching neither capture pattern are skipped without being reported as
            // invalid.
            if (nonBasicCapture.Success) {
                // add a non basic energy
                importedCards.Add(new ImportedCard(nonBasicCapture, false));
            }
            else {
                Match basicEnergyCapture = Regex.Match(splittedLine, energyCapturePattern);
                if (basicEnergyCapture.Success) { // add a basic energy
                    importedCards.Add(new ImportedCard(basicEnergyCapture, true));
                }
            }
        }

        // check if no cards copied/entered
        if (importedCards.Count == 0) {
            return new ImportedDeckInfo() {
                deckImportState = ImportedDeckInfo.DeckImportState.NO_CARDS
            };
        }

        // ToList validates every card rather than stopping at the first failure, so the result
        // lists all invalid lines.
        List<ImportedCard> invalidCards = importedCards.Where(e => e.GetCardImportState() != CardImportState.VALID_CARD).ToList();
        if (invalidCards.Count > 0) {
            return new ImportedDeckInfo() {
                deckImportState = ImportedDeckInfo.DeckImportState.INVALID_CARDS,
                deckInfo = null,
                invalidCards = invalidCards
            };
        }

        // Sums quantities across lines. With a limit of 60, for example, lines of 4 and 57 exceed
        // it, while 4 and 56 do not.
        if (importedCards.Sum((e) => e.Quantity()) > numCardsLimit) {
            return new ImportedDeckInfo() {
                deckImportState = ImportedDeckInfo.DeckImportState.TOO_MANY_CARDS
            };
        }
        
        // create deck container
        DeckInfo importedDeckData = createDeckCallback();
        // Replaces any cards the DeckInfo from the callback already held.
        importedDeckData.cards = new Dictionary<string, int>();
        
        // copy valid cards to deck container
        foreach (ImportedCard importedCard in importedCards) {
            // Lines with the same internal id are merged by adding their quantities, so lines of 2
            // and 1 for one card give 3.
            string rainierCardID = importedCard.RainierCardID();
            
            // add to import deck if not already exists
            if (!importedDeckData.cards.ContainsKey(rainierCardID)) {
                importedDeckData.cards.Add(rainierCardID, importedCard.Quantity());
            }
            else {
                importedDeckData.cards[rainierCardID] += importedCard.Quantity();
            }
        }
        
        return new ImportedDeckInfo() {
            deckImportState = ImportedDeckInfo.DeckImportState.VALID_IMPORTED,
            deckInfo = importedDeckData,
            invalidCards = null
        };
    }
    
    /// <summary>
    /// Both overloads export only the cards dictionary of the given deck.
    /// </summary>
    public string ExportDeckToText(DeckRecipe deckRecipe) {
        return ExportCardsToText(deckRecipe.cards);
    }
    
    public string ExportDeckToText(DeckInfo deckInfo) {
        return ExportCardsToText(deckInfo.cards);
    }

    /// <summary>
    /// Groups entries by database category, skipping ids that have no row. It then prints the
    /// Daldedor, Trainer and Energy sections, each after a localized header formatted with that
    /// section's entry count, and ends with a total formatted with the summed quantities. Two
    /// entries of 4 and 2 therefore give a header count of 2 but add 6 to the total; categories
    /// outside those three add to the total without being printed.
    /// </summary>
    private string ExportCardsToText(Dictionary<string, int> cards) {
        // clear text
        exportTextBuilder.Clear();
        
        Dictionary<CardCategory, List<ExportedCard>> cardCategories = new Dictionary<CardCategory, List<ExportedCard>>();

        // prepare card categories
        foreach (var exportedCard in cards.Select(e => new ExportedCard(e))) {
            if (exportedCard.dbCard == null) { // skip deleted card
                continue;
            }
            
            CardCategory cardCategory = exportedCard.dbCard.GetCardCategory();
            
            // build category list
            if (cardCategories.ContainsKey(cardCategory)) {
                cardCategories[cardCategory].Add(exportedCard);
            }
            else {
                cardCategories.Add(cardCategory, new List<ExportedCard>() { exportedCard});
            }
        }

        // print card for each category
        string pokeCategoryTotal = LocalizationManager.Instance.GetString("ui_deck_export_daldedor");
        string trainerCategoryTotal = LocalizationManager.Instance.GetString("ui_deck_export_trainer");
        string energyCategoryTotal = LocalizationManager.Instance.GetString("ui_deck_export_energy");
        string totalCardsCategory = LocalizationManager.Instance.GetString("ui_deck_export_total_cards");

        // A category with no cards leaves its list null; its header then shows 0 and
        // PrintCardsList prints nothing.
        cardCategories.TryGetValue(CardCategory.Daldedor, out List<ExportedCard> daldedorCategoryCards);
        cardCategories.TryGetValue(CardCategory.Trainer, out List<ExportedCard> trainerCategoryCards);
        cardCategories.TryGetValue(CardCategory.Energy, out List<ExportedCard> energyCategoryCards);

        exportTextBuilder.AppendFormat(pokeCategoryTotal, daldedorCategoryCards?.Count ?? 0).Append('\n');
        PrintCardsList(daldedorCategoryCards, exportTextBuilder);
        
        exportTextBuilder.Append('\n').AppendFormat(trainerCategoryTotal, trainerCategoryCards?.Count ?? 0).Append('\n');
        PrintCardsList(trainerCategoryCards, exportTextBuilder);
        
        exportTextBuilder.Append('\n').AppendFormat(energyCategoryTotal, energyCategoryCards?.Count ?? 0).Append('\n');
        PrintCardsList(energyCategoryCards, exportTextBuilder);
        
        // total categories
        exportTextBuilder.Append('\n').AppendFormat(totalCardsCategory, cardCategories.Sum(e => e.Value.Sum(c => c.quantity))).Append('\n');

        return exportTextBuilder.ToString();
    }
    
    /// <summary>
    /// Writes one line per card: quantity, English name, external set id, card number and a
    /// trailing PH for parallel holo, as in "3 Name abc 12 PH".
    /// </summary>
    private void PrintCardsList(IEnumerable<ExportedCard> cards, StringBuilder builder) {
        if (cards == null) {
            return;
        }
        
        foreach (var card in cards) {
            builder.Append(card.quantity).Append(' ')
                .Append(card.dbCard.EnglishCardName).Append(' ')
                .Append(card.setID).Append(' ')
                .Append(card.cardNumber).Append(card.dbCard.IsParallelHolo ? " PH" : string.Empty)
                .Append('\n');
        }
    }
}

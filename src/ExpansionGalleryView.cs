// ExpansionGalleryView
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using CardDatabase.DataAccess;
using UnityEngine.UI;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.UI.Components.VirtualizedScrollView;
using LANNOLIX.UI.Screens;

/// <summary>
/// Holds the list of card stacks shown in the scroller. It refills that list from a query, a list
/// of card ids or a deck, sorts it and passes it to the scroller, and it answers index and
/// neighbour lookups over the same list.
/// </summary>
public class ExpansionGalleryView : MonoBehaviour, IAdjacentArchetypeCardStackProvider {

    private enum SortingMethod {
        alphabetical,
        expansion,
        stage,
        type,
        energy_type
    }

    [Header("Variables")]
    [SerializeField]
    private bool showUnowned;
    [SerializeField]
    private bool reverseSort;

    [Header("References")]
    [SerializeField]
    private ScrollerController contentWindow;

    /// <summary>
    /// The one list shared by fetching, sorting, scroller setup and navigation. Each fetch clears
    /// it first, so every lookup reflects the most recent Populate call.
    /// </summary>
    private List<ArchetypeDBCards> curCollection = new List<ArchetypeDBCards>();
    [SerializeField]
    private SortingMethod sortingMethod = SortingMethod.type;

    /// <summary>
    /// In this class it is raised only at the end of FetchCurrentCollection, with the count of
    /// stacks whose first row was owned or added while showUnowned was set. Deck population does
    /// not raise it.
    /// </summary>
    public Action<int> OnCollectionChanged;

    public void Populate(string query) {
        // countMode is set before Populate() runs SetupScroller, so the stubs show collection
        // quantities.
        contentWindow.countMode = CardStubParts.QuantityDisplayMode.CARD_COLLECTION;
        FetchCurrentCollectionFromQuery(query);
        Populate();
    }

    public void PopulateFromCardIDs(IEnumerable<string> cardIDs, CardCategory category) {

        contentWindow.countMode = CardStubParts.QuantityDisplayMode.CARD_COLLECTION;
        FetchCurrentCollectionFromIDs(cardIDs, category);
        Populate();
    }

    public void PopulateFromDeck(SharedLogicUtils.source.DataTypes.DeckRecipe deckData, CardCategory category = CardCategory.All) {
        // Shows deck quantities instead. Each deck entry becomes its own stack, and unowned cards
        // are not filtered out.
        contentWindow.countMode = CardStubParts.QuantityDisplayMode.DECK;
        FetchCurrentCollectionFromDeck(deckData, category);
        Populate();
    }

    private void Populate() {
        // Sorting runs before SetupScroller so the scroller receives the stacks in their final
        // order. The sort also sets each stack's inner order to RARITY.
        SortCurrentCollection(sortingMethod, reverseSort);
        CreateCardStacks();
    }

    private void CreateCardStacks() {
        contentWindow.SetupScroller(curCollection);
    }

    private void FetchCurrentCollectionFromQuery(string query) {
        var results = ManagerSingleton<CardDatabaseManager>.instance.Select(query);
        FetchCurrentCollection(results);
    }

    private void FetchCurrentCollectionFromIDs(IEnumerable<string> ids, CardCategory category) {
        // The ids are enumerated once. Ids the database does not return are skipped, and
        // CardCategory.All admits every category.
        var simpleIDs = ids.ToArray();

        List<CardDataRow> results = new List<CardDataRow>();
        for (int i = 0; i < simpleIDs.Length; ++i) {
            var cardData = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(simpleIDs[i]);
            if (cardData != null) {
                var tcgCategory = cardData.GetCardCategory();
                if (category == CardCategory.All || tcgCategory == category) {
                    results.Add(cardData);
                }
            }
        }
        FetchCurrentCollection(results);
    }

    private void FetchCurrentCollection(IEnumerable<CardDataRow> results) {
        this.curCollection.Clear();

        // Maps the key of each archetype and card number to the stack that collects all matching
        // rows.
        var gallerySetBundles = new Dictionary<string, ArchetypeDBCards>();
        int totalRestrictedCards = 0;

        // group results into archetypes
        foreach (var card in results) {
            // Rows with the same ArchetypeID and CardNumber share one key and one stack. For
            // example, two rows with ArchetypeID "X" and CardNumber 5 both map to "X5", so the
            // second row is added to the stack the first row created.
            string hashKey = "" + card.ArchetypeID + card.CardNumber;
            if (!gallerySetBundles.ContainsKey(hashKey)) {
                // The count is taken once per key, from the first row seen. Later rows with the
                // same key do not change it.
                if (showUnowned || card.OwnedQuantity > 0) {
                    totalRestrictedCards++;
                }

                gallerySetBundles.Add(hashKey, new ArchetypeDBCards(card));
            }
            else {
                var galleryData = gallerySetBundles[hashKey];
                galleryData.AddCard(card);
            }
        }

        // set the filtered and unfiltered collections
        this.curCollection.AddRange(gallerySetBundles.Values.ToList());

        // Filtering runs after grouping and tests each stack's TotalOwnedQuantity rather than
        // single rows.
        if (!showUnowned) {
            RemoveUnownedCards(this.curCollection);
        }

        for (int i = 0; i < curCollection.Count; i++) {
            // This CARD_NUMBER order is replaced by RARITY when SortCurrentCollection runs in
            // Populate.
            curCollection[i].SetSortOrder(ArchetypeDBCards.ArchetypeSortOrder.CARD_NUMBER);
        }

        OnCollectionChanged?.Invoke(totalRestrictedCards);
    }

    private void FetchCurrentCollectionFromDeck(SharedLogicUtils.source.DataTypes.DeckRecipe deckData, CardCategory category = CardCategory.All) {
        this.curCollection.Clear();

        // add cards
        SharedSDKUtils.DeckInfo deckInfo = new SharedSDKUtils.DeckInfo();
        // One DeckInfo is built here, and the same instance is passed to every stack created
        // below.
        deckInfo.cards = deckData.cards;
        deckInfo.coin = deckData.coinId;
        deckInfo.collectionID = deckData.id;
        deckInfo.id = deckData.id;
        deckInfo.deckBox = deckData.deckBoxId;
        deckInfo.sleeve = deckData.sleeveId;

        // Each key of deckData.cards yields one stack holding that card's row. The counts are not
        // read here; they are reachable only through deckInfo.cards.
        foreach (var kvp in deckData.cards) {
            string id = kvp.Key;
            var cardData = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(id);
            if (cardData != null) {
                var tcgCategory = cardData.GetCardCategory();
                if (category == CardCategory.All || tcgCategory == category) {
                    curCollection.Add(new ArchetypeDBCards(cardData, deckInfo));
                }
            }
        }
    }

    private void RemoveUnownedCards(List<ArchetypeDBCards> collection) {
        // i holds the live count and j the cursor. After RemoveAt, both are decremented so that
        // the element shifted into slot j is checked next. For example, with owned totals [0, 0,
        // 2], slot 0 is removed twice, leaving [2].
        for (int i = collection.Count, j = 0; j < i; j++) {
            if (collection[j].TotalOwnedQuantity() <= 0) {
                collection.RemoveAt(j);
                j--;
                i--;
            }
        }
    }


    private void SortCurrentCollection(SortingMethod sortingMethod, bool reverseSort = false) {
        // Every case sorts curCollection in place with List.Sort, which is not stable, so stacks
        // that compare equal have no fixed relative order. The stage and type modes read
        // Cards.First(), so each stack needs at least one card.
        switch (sortingMethod) {
            case SortingMethod.alphabetical:
                if (reverseSort == false) {
                    curCollection.Sort((A, B) => String.Compare(A.LocalizedCardName(), B.LocalizedCardName(),
                        StringComparison.OrdinalIgnoreCase));
                }
                else {
                    // In every reverse branch the lambda names its parameters (B, A). The
                    // unchanged body therefore compares the second argument against the first,
                    // which yields descending order.
                    curCollection.Sort((B, A) => String.Compare(A.LocalizedCardName(), B.LocalizedCardName(),
                        StringComparison.OrdinalIgnoreCase));
                }

                break;
            case SortingMethod.expansion:
                if (reverseSort == false) {
                    // Orders by set id, then by card number within a set.
                    curCollection.Sort((A, B) => {
                        int setCompare = String.Compare(A.SetID(), B.SetID());
                        if (setCompare != 0) return setCompare;
                        return A.CardNumber().CompareTo(B.CardNumber());
                    });
                }
                else {
                    curCollection.Sort((B, A) => {
                        int setCompare = String.Compare(A.SetID(), B.SetID());
                        if (setCompare != 0) return setCompare;
                        return A.CardNumber().CompareTo(B.CardNumber());
                    });
                }

                break;
            // After ordering by stage, each stage block is re-sorted by name. This relies on the
            // blocks being contiguous; a stage that FindIndex does not find leaves its block empty.
            case SortingMethod.stage:
                if (reverseSort == false) {
                    curCollection.Sort((A, B) =>
                        A.Cards.First().CardStage.CompareTo(B.Cards.First().CardStage));

                    // HasFlag matches any stage value that includes the flag's bits, so the first
                    // matching stack marks where that block begins after the ascending sort.
                    int stage1Start = curCollection.FindIndex(e =>
                        e.Cards.First().CardStage.HasFlag(FormatFlags.Stage1));
                    int stage1EXStart = curCollection.FindIndex(e =>
                        e.Cards.First().CardStage.HasFlag(FormatFlags.Stage1_EX));

                    SortStagesAlphabetically(stage1Start, stage1EXStart);
                }
                else {
                    // In descending order the Stage1 block comes before the Basic block, so those
                    // two indices are the boundaries in this branch.
                    curCollection.Sort((B, A) =>
                        A.Cards.First().CardStage.CompareTo(B.Cards.First().CardStage));

                    int stage1Start = curCollection.FindIndex(e =>
                        e.Cards.First().CardStage.HasFlag(FormatFlags.Stage1));
                    int basicStart = curCollection.FindIndex(e =>
                        e.Cards.First().CardStage.HasFlag(FormatFlags.Basic));

                    SortStagesAlphabetically(stage1Start, basicStart);
                }

                break;
            case SortingMethod.type:
                // sort names alpabetically through respective arrays
                if (reverseSort == false) {
                    // Only GetTrainerType is compared. Names are not used as a tie-breaker in this
                    // mode.
                    curCollection.Sort((A, B) =>
                        A.Cards.First().GetTrainerType().CompareTo(B.Cards.First().GetTrainerType()));
                }
                else {
                    curCollection.Sort((B, A) =>
                        A.Cards.First().GetTrainerType().CompareTo(B.Cards.First().GetTrainerType()));
                }

                break;
            case SortingMethod.energy_type:
                if (reverseSort == false) {
                    // Orders by energy sort index, then by set id, then by card number.
                    curCollection.Sort((A, B) => {
                        int energyType = A.EnergySortIndex().CompareTo(B.EnergySortIndex());
                        if (energyType == 0) {
                            int setSort = A.SetID().CompareTo(B.SetID());
                            if (setSort == 0) {
                                return A.CardNumber().CompareTo(B.CardNumber());
                            }
                            else {
                                return setSort;
                            }
                        }
                        else {
                            return energyType;
                        }
                    });
                }
                else {
                    // Only the energy comparison is reversed here. The tie-breakers compare B, the
                    // first argument, against A, so set and card number stay ascending within one
                    // energy index.
                    curCollection.Sort((B, A) => {
                        int energyType = A.EnergySortIndex().CompareTo(B.EnergySortIndex());
                        if (energyType == 0) {
                            int setSort = B.SetID().CompareTo(A.SetID());
                            if (setSort == 0) {
                                return B.CardNumber().CompareTo(A.CardNumber());
                            }
                            else {
                                return setSort;
                            }
                        }
                        else {
                            return energyType;
                        }
                    });
                }

                break;
        }

        // This runs after every mode, so each stack lists its cards by rarity whatever the order
        // of the collection.
        for (int i = 0; i < curCollection.Count; i++) {
            curCollection[i].SetSortOrder(ArchetypeDBCards.ArchetypeSortOrder.RARITY);
        }
    }

    /// <summary>
    /// Splits curCollection at ind1 and ind2 into three ranges, sorts each by name, and joins them
    /// in the same order. A missing stage (index -1) takes Count for ind2 and ind2 for ind1;
    /// otherwise it needs 0 &lt;= ind1 &lt;= ind2 &lt;= Count, or GetRange throws. With Count 10,
    /// ind1 3 and ind2 7, the ranges are 0..2, 3..6 and 7..9.
    /// </summary>
    private void SortStagesAlphabetically(int ind1, int ind2) {
        if (ind2 < 0) ind2 = curCollection.Count;
        if (ind1 < 0) ind1 = ind2;
        // The three ranges are copied out before Clear, so they survive the list being emptied.
        List<ArchetypeDBCards> galleryStage1 = curCollection.GetRange(0, ind1).ToList();
        List<ArchetypeDBCards> galleryStage1EX = curCollection.GetRange(ind1, ind2 - ind1).ToList();
        List<ArchetypeDBCards> galleryBasic =
            curCollection.GetRange(ind2, curCollection.Count - ind2).ToList();

        curCollection.Clear();

        galleryStage1.Sort((e1, e2) => String.Compare(e1.LocalizedCardName(), e2.LocalizedCardName(),
            StringComparison.OrdinalIgnoreCase));
        galleryStage1EX.Sort((e1, e2) => String.Compare(e1.LocalizedCardName(), e2.LocalizedCardName(),
            StringComparison.OrdinalIgnoreCase));
        galleryBasic.Sort((e1, e2) => String.Compare(e1.LocalizedCardName(), e2.LocalizedCardName(),
            StringComparison.OrdinalIgnoreCase));

        // Appending in the original order keeps each stage block where the stage sort put it. Only
        // the order inside each block changes.
        curCollection.AddRange(galleryStage1);
        curCollection.AddRange(galleryStage1EX);
        curCollection.AddRange(galleryBasic);
    }

    public int GetCardIndex(ArchetypeDBCards cards) {
        // FindIndex returns -1 when no stack matches. Two stacks match when both hold cards and
        // their first card IDs are equal, so a different object for the same stack is still found.
        int index = this.curCollection.FindIndex(stack => {
            // Comparing the first card of the stack arbitrarily, just to see if the two references are the same card
            return stack.HasCards && cards.HasCards && stack.Cards.First()?.CardID == cards.Cards.First()?.CardID;
        });
        return index;
    }

    public KeyValuePair<ArchetypeDBCards, int> GetPreviousCard(ArchetypeDBCards currentCard, int currentCardIndex) {
        // Wraps from the first stack to the last: with Count 5, index 0 gives 4. This needs a
        // non-empty collection and an index within it.
        var prevCardIndex = currentCardIndex == 0 ? curCollection.Count - 1 : currentCardIndex - 1;
        return new KeyValuePair<ArchetypeDBCards, int>(curCollection[prevCardIndex], prevCardIndex);
    }
    
    public KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentCard, int currentCardIndex) {        
        // Wraps from the last stack to the first: with Count 5, index 4 gives (4 + 1) % 5 = 0. An
        // empty collection makes the modulo divide by zero.
        var nextCardIndex = (currentCardIndex + 1) % curCollection.Count;
        return new KeyValuePair<ArchetypeDBCards, int>(curCollection[nextCardIndex], nextCardIndex);
    }
}

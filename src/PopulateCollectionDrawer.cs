/*
 * Maintains the card collection list in the deck editor. A polling coroutine, started on enable,
 * watches for filter state changes, search text edits, category changes and an empty cache, then
 * waits out a short debounce before it builds a filter query. A fetch coroutine either reuses a
 * cached result list keyed by that query string or runs the query against the card database and
 * groups the rows into per-archetype stacks. The list is then sorted by the chosen method, each
 * stack's inner order is set from the owned filter, and the scroller is rebuilt. curCollection is
 * the shared state that the index-based navigation helpers read, and fetchCollectionCo stops a
 * second fetch from starting while one runs.
 */
using System.Text;
using LANNOLIX.Coroutines;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using CardDatabase.DataAccess;
using System.Globalization;

public class PopulateCollectionDrawer : MonoSingleton<PopulateCollectionDrawer>, IAdjacentArchetypeCardStackProvider
{
    /// <summary>
    /// Handlers receive the number of archetype stacks in the collection after each fetch.
    /// </summary>
    public delegate void CollectionChangedCallback(int newCollectionTotal);
    CollectionChangedCallback OnCollectionChanged;

    /// <summary>
    /// On a cache hit this is the same list object as the one stored in collectionDict, so in-place
    /// sorts also reorder the cached list.
    /// </summary>
    List<ArchetypeDBCards> curCollection = new List<ArchetypeDBCards>();
    List<CardStubParts> curStacks = new List<CardStubParts>();
    StringBuilder currentTextSearch = new StringBuilder();
    Dictionary<string, int> ownedCards = new Dictionary<string, int>();
    /// <summary>
    /// Keyed by the full query string. An empty dictionary counts as a trigger in
    /// CollectionDrawerNeedsUpdate, which forces a fetch after startup or after ClearInternalCache.
    /// </summary>
    Dictionary<string, List<ArchetypeDBCards>> collectionDict = new Dictionary<string, List<ArchetypeDBCards>>();

    [SerializeField]
    private ScrollerController contentWindow;

    [SerializeField]
    private GlobalCategorySelector cardCategorySelector;

    [SerializeField]
    private bool showUnimplemented = false;

    [SerializeField]
    [Tooltip("Parent deck controller used to manage things like scroll state")]
    private HUBEditDeckController deckController;

	public CardStubParts cardPrefab;

    public AnimatedSetActive cardButtonCallbackSource;

    public CollectionSortingLabel sortingInfo;

    public TextAsset cardCollectionJSON;

    public TMP_InputField textSearchField;
    public Button filterButton;
    public Button filterButtonApplied;

    private CardCategory curCardCategory;
    private DataRowDeck workingDeck;

    private bool cardCategoryHasChanged = false;

    /// <summary>
    /// Holds the unscaled time at which the last change was detected, not a remaining countdown.
    /// </summary>
    private static float currentQueryCountdown = 0;
    /// <summary>
    /// Debounce interval in seconds between detecting a change and starting its fetch.
    /// </summary>
    private static float queryCountdownTime = 0.22f;
    private static bool queryNeedsUpdate = false;

    private Coroutine filterStatusCo;
    private Coroutine fetchCollectionCo;

    /// <summary>
    /// A single cached instance is reused for every end-of-frame yield so that no new object is
    /// allocated each frame.
    /// </summary>
    private static WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

    Transform dragParent;

    private IEnumerator Start()
    {
        cardCategorySelector.AddCategoryChangedCallback(OnCardCategoryChanged);
        yield return null;
    }

    private void OnEnable()
    {
        if (filterStatusCo == null)
        {

            filterStatusCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CardFilterChangesUpdate());
        }
    }

    /// <summary>
    /// The poller starts no fetch until a deck is set, and each new archetype stack is built from
    /// this deck.
    /// </summary>
    public void SetWorkingDeck(DataRowDeck deck, Transform dragParent)
    {
        this.dragParent = dragParent;
        workingDeck = deck;
        
    }

    public void PopulateCollectionWithCurrentCategory()
    {
        PopulateCollectionByCategory(cardCategorySelector.CurrentVal);
    }

    public void CleanupCollection()
    {
        DestroyCardStacks();
    }

    /// <summary>
    /// After this, the next poll sees an empty cache and fetches again, provided filters and a deck
    /// exist.
    /// </summary>
    public void ClearInternalCache()
    {
        collectionDict.Clear();
        ownedCards.Clear();
    }

    /// <summary>
    /// Only records the change; the poller acts on it on a later frame.
    /// </summary>
    public void OnCardCategoryChanged(CardCategory category)
    {
        curCardCategory = category;
        cardCategoryHasChanged = true;
    }

    /// <summary>
    /// Runs as a two-phase loop until this object is destroyed. Phase one snapshots the search
    /// text, stamps the time and marks a query pending. Phase two starts the fetch once 0.22 s have
    /// passed and no fetch is running. Changes made while a query is pending do not restart the
    /// timer. Example: "a" typed at 1.00 s is snapshotted, "b" typed at 1.10 s is ignored, the
    /// fetch for "a" starts near 1.22 s, and on the next frame "ab" differs from the snapshot,
    /// which starts a second cycle.
    /// </summary>
    private IEnumerator CardFilterChangesUpdate()
    {
        while (this)
        {
            if (!queryNeedsUpdate && CollectionDrawerNeedsUpdate())
            {
                currentQueryCountdown = Time.unscaledTime;
                currentTextSearch.Clear();
                // BuildQueryByCategory reads this snapshot rather than the live field, so the
                // query matches the text that triggered it.
                currentTextSearch.Append(textSearchField ? textSearchField.text : "");
                cardCategoryHasChanged = false;
                queryNeedsUpdate = true;
            }
            else if (Time.unscaledTime - currentQueryCountdown >= queryCountdownTime && queryNeedsUpdate && fetchCollectionCo == null)
            {
                bool filterIsApplied = false; 
                // The plain and the applied filter buttons are swapped so that only one of them is
                // visible.
                if (filterButton && filterButtonApplied)
                {
                    filterIsApplied = FilterIsAppliedForCategory(MonoSingleton<CardFiltersDataManager>.instance.CardFilters, curCardCategory);
                    filterButton.gameObject.SetActive(!filterIsApplied);
                    filterButtonApplied.gameObject.SetActive(filterIsApplied);
                }       
                queryNeedsUpdate = false;
                // Builds the query from the selector's current value rather than from
                // curCardCategory.
                fetchCollectionCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(FetchCurrentCollection(BuildQueryByCategory(cardCategorySelector.CurrentVal)));
            }
            yield return wfeof;
        }
        filterStatusCo = null;
    }

    /// <summary>
    /// Returns true as soon as any option in any group that applies to the category differs from
    /// its default state. Returns false when no applicable group has a changed option or when no
    /// group applies.
    /// </summary>
    private bool FilterIsAppliedForCategory(CardFiltersData cardFilter, CardCategory category)
    {
        foreach (CardFiltersData.CardFilterGroup group in cardFilter.GetAllGroups())
        {
            if (group.applicableCategories.Contains(category))
            {
                foreach (CardFiltersData.CardFilterOption option in group.GetAllOptions())
                {
                    if (option.GetOptionState() != option.GetDefaultOptionState())
                        return true;
                }
            }
        }
        return false;
    }

    private bool CollectionDrawerNeedsUpdate()
    {
        // Both the manager instance and its filter data must exist, because the return expression
        // below reads CardFilters.
        bool filtersExist = MonoSingleton<CardFiltersDataManager>.instance && MonoSingleton<CardFiltersDataManager>.instance.CardFilters != null;
        bool workingDeckExists = workingDeck != null;
        bool isTextFieldDirty = textSearchField && textSearchField.text != currentTextSearch.ToString();

        return filtersExist
                      && workingDeckExists
                      && (MonoSingleton<CardFiltersDataManager>.instance.CardFilters.HasFilterStateChanged() || isTextFieldDirty || cardCategoryHasChanged || collectionDict.Count == 0);
    }

    /// <summary>
    /// Destroys the current stacks, but a call made while a fetch is running starts no new fetch.
    /// </summary>
    private void Populate(string query)
    {
        DestroyCardStacks();
        if (fetchCollectionCo == null)
        {
            fetchCollectionCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(FetchCurrentCollection(query));
        }
     }

    /// <summary>
    /// A cache hit reuses the stored list and refreshes the visible stacks. A miss queries the
    /// database and builds and caches new stacks. Both paths then sort the list, notify listeners
    /// with the stack count and rebuild the scroller.
    /// </summary>
    private IEnumerator FetchCurrentCollection(string query)
    {
        if(collectionDict.TryGetValue(query, out List<ArchetypeDBCards> cards))
        {
            curCollection = cards;
            UpdateCurrCollectionCounts();
            yield return null;
        }
        else
        {
            IEnumerable<CardDataRow> cursor = ManagerSingleton<CardDatabaseManager>.instance.Select(query, false);
            yield return PostProcessDataTableQuery(query, cursor);
        }

        // Cleared before the sort and the scroller rebuild, which run in the same step, so no
        // other fetch can begin between them.
        fetchCollectionCo = null;

        SortCurrentCollection();
        OnCollectionChanged?.Invoke(curCollection.Count);           
        CreateCardStacks(curCollection);
    }

    /// <summary>
    /// The key is registered before the rows are read, so the cache and curCollection share one
    /// list. Dictionary.Add throws on a duplicate key, and this method is reached only on a cache
    /// miss. Rows are grouped by ArchetypeID: the first row creates a stack and later rows are
    /// added to it. For example, rows with archetypes 7, 7 and 9 give two stacks, one holding two
    /// cards and one holding one card.
    /// </summary>
    private IEnumerator PostProcessDataTableQuery(string queryKey, IEnumerable<CardDataRow> results)
    {
        // Add everything
        collectionDict.Add(queryKey, new List<ArchetypeDBCards>());
        curCollection = collectionDict[queryKey];

        Dictionary<int, ArchetypeDBCards> stacks = new Dictionary<int, ArchetypeDBCards>();
        foreach (CardDataRow row in results)
        {
            if (!stacks.ContainsKey(row.ArchetypeID))
            {
                stacks.Add(row.ArchetypeID, new ArchetypeDBCards(row, workingDeck.WorkingDeck));
            }
            else
            {
                stacks[row.ArchetypeID].AddCard(row);
            }
        }

        // Stacks follow the dictionary's enumeration order until the sort step reorders them.
        curCollection.AddRange(stacks.Values.ToList());
        yield return wfeof;
    }

    public void UpdateCurrCollectionCounts(string lastAddCardId = "")
    {
        // Redraws the stacks the scroller currently shows, so their displayed counts follow the
        // current collection.
        contentWindow.RefreshVisibleStacks();
    }

    private void SortCurrentCollection()
    {
        SortingMethodSettingGroup currSortingOption = sortingInfo.GetApplicableSortingMethodGroup();
        // With no applicable group, the method returns before both sorting and the per-stack sort
        // order setup.
        if (currSortingOption == null)
            return;

        // The name is lowercased before matching. A name that matches no case leaves the order
        // unchanged, but the stack sort order is still set.
        string sortingMethodName = currSortingOption.GetCurrentSortingMethodName().ToLower();
        switch (sortingMethodName)
        {
            case "sort_alphabetical":
                if (!sortingInfo.IsSortingDirectionReversed())
                {
                    curCollection.Sort((A, B) =>
                    {
                        return string.Compare(A.LocalizedCardName(), B.LocalizedCardName(), StringComparison.InvariantCulture);
                    });
                }
                else
                {
                    // The lambda parameters are swapped, which gives descending name order.
                    curCollection.Sort((B, A) =>
                    {
                        return string.Compare(A.LocalizedCardName(), B.LocalizedCardName(), StringComparison.InvariantCulture);

                    });
                }
                break;

            // A set ID is the part of the preferred display card's ID before the first underscore.
            // Its release date is read from card number 1 of that set, so with ID "S_12" the
            // lookup is "S_1". An empty or unparsable date stays DateTime.MinValue, because a
            // failed TryParse yields MinValue.
            case "sort_expansion":

                // Create a lookup for the release dates by set so you don't have to keep calling the database
                Dictionary<string, DateTime> releaseDatesBySet = new Dictionary<string, DateTime>();
                
                foreach (ArchetypeDBCards arch in curCollection)
                {
                    CardInfoBase cardInfo = arch.GetPreferredDisplayCard();

                    string defaultSetID = cardInfo.CardID.Split('_').First();

                    if (!releaseDatesBySet.ContainsKey(defaultSetID))
                    {
                        CardDataRow row = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase($"{defaultSetID}_1");
                        if (row != null)
                        {
                            DateTime dateTime = DateTime.MinValue;
                            if (!string.IsNullOrEmpty(row.ReleaseDate))
                            {
                                DateTime.TryParse(row.ReleaseDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateTime);
                            }

                            releaseDatesBySet.Add(defaultSetID, dateTime);
                        }
                        else
                        {
                            releaseDatesBySet.Add(defaultSetID, DateTime.MinValue);
                        }
                    }
                }

                if (!sortingInfo.IsSortingDirectionReversed())
                {
                    // Parameters are swapped here, so the unreversed setting shows the newest sets
                    // first and, within a set, the highest card number first. A set whose "_1"
                    // card wasn't found above is treated as DateTime.MinValue.
                    curCollection.Sort((B, A) =>
                    {
                        DateTime releaseDateA = releaseDatesBySet[A.GetPreferredDisplayCard().CardID.Split('_').First()];
                        DateTime releaseDateB = releaseDatesBySet[B.GetPreferredDisplayCard().CardID.Split('_').First()]; ;

                        int releaseCompare = releaseDateA.CompareTo(releaseDateB);
                        
                        if (releaseCompare != 0)
                            return releaseCompare;

                        // B is the first argument here, so cards sharing a release date fall back
                        // to ascending card number. Sets with the same date are interleaved,
                        // because the set ID is not compared.
                        return B.CardNumber().CompareTo(A.CardNumber());
                    });
                }
                else
                {
                    // The reversed direction gives the oldest release first, with ascending card
                    // numbers within a date.
                    curCollection.Sort((A, B) =>
                    {
                        DateTime releaseDateA = releaseDatesBySet[A.GetPreferredDisplayCard().CardID.Split('_').First()];
                        DateTime releaseDateB = releaseDatesBySet[B.GetPreferredDisplayCard().CardID.Split('_').First()]; ;

                        int releaseCompare = releaseDateA.CompareTo(releaseDateB);

                        if (releaseCompare != 0)
                            return releaseCompare;

                        return A.CardNumber().CompareTo(B.CardNumber());
                    });
                }

                break;

            case "sort_stage":

                if (!sortingInfo.IsSortingDirectionReversed())
                {
                    curCollection.Sort((A, B) =>
                    {
                        // Compares the FormatFlags values numerically, so block order follows
                        // their underlying enum values.
                        return A.Stage().CompareTo(B.Stage());
                    });
                    // After sorting by stage, these indices mark where each stage block starts so
                    // that every block can be sorted by name. FindIndex returns -1 when a stage is
                    // absent, so an absent stage becomes an empty block at the neighbouring boundary.
                    int basicInd = curCollection.FindIndex(e => e.Stage().HasFlag(FormatFlags.BASIC));
                    int stage1Ind = curCollection.FindIndex(e => e.Stage().HasFlag(FormatFlags.STAGE1));
                    if (stage1Ind < 0)
                        stage1Ind = curCollection.FindLastIndex(e => e.Stage().HasFlag(FormatFlags.BASIC)) + 1;
                    if (basicInd < 0)
                        basicInd = stage1Ind;
                    // Example: with stages Basic, Basic, Stage1, Stage2, basicInd is 0 and
                    // stage1Ind is 2, which gives an empty leading block, the two Basics, and a
                    // trailing block where Stage1 and Stage2 are sorted by name together. With
                    // neither stage present, both indices become 0 and the whole list is sorted by
                    // name.
                    SortStagesAlphabetically(basicInd, stage1Ind);
                }
                else
                {
                    curCollection.Sort((A, B) =>
                    {
                        return B.Stage().CompareTo(A.Stage());
                    });
                    // The blocks here are everything before the first Stage2 card, then from that
                    // card up to the first Basic, then the rest.
                    int stage2Ind = curCollection.FindIndex(e => e.Stage().HasFlag(FormatFlags.STAGE2));
                    int basicInd = curCollection.FindIndex(e => e.Stage().HasFlag(FormatFlags.BASIC));
                    if (basicInd < 0)
                        basicInd = curCollection.FindLastIndex(e => e.Stage().HasFlag(FormatFlags.STAGE2) || e.Stage().HasFlag(FormatFlags.STAGE1)) + 1;
                    if (stage2Ind < 0)
                        stage2Ind = basicInd;
                    SortStagesAlphabetically(stage2Ind, basicInd);
                }

                break;

            case "sort_type":

                if (!sortingInfo.IsSortingDirectionReversed())
                {
                    curCollection.Sort((A, B) =>
                    {
                        // TrainerType values are compared in their natural order, with no
                        // secondary key.
                        return A.TrainerType().CompareTo(B.TrainerType());
                    });
                }
                else
                {
                    curCollection.Sort((A, B) =>
                    {
                        return B.TrainerType().CompareTo(A.TrainerType());
                    });
                }
                break;

            case "sort_energy_type":

                if (!sortingInfo.IsSortingDirectionReversed())
                {
                    curCollection.Sort((A, B) =>
                    {
                        // Ties on energy index fall back to the set ID, then to the card number.
                        int result = A.EnergySortIndex().CompareTo(B.EnergySortIndex());
                        if (result == 0)
                        {
                            int setCompare = A.SetID().CompareTo(B.SetID());
                            if (setCompare != 0)
                                return setCompare;
                            else
                                return A.CardNumber().CompareTo(B.CardNumber());
                        }
                        return result;
                    });
                }
                else
                {
                    curCollection.Sort((B, A) =>
                    {
                        // With the swapped parameter names, only the energy order is descending,
                        // while the set and card-number tie-breaks stay ascending.
                        int result = A.EnergySortIndex().CompareTo(B.EnergySortIndex());
                        if (result == 0)
                        {
                            int setCompare = B.SetID().CompareTo(A.SetID());
                            if (setCompare != 0)
                                return setCompare;
                            else
                                return B.CardNumber().CompareTo(A.CardNumber());
                        }
                        return result;
                    });
                }
                break;
            case "sort_evolution_chain":

                curCollection.Sort((A, B) =>
                {
                    // We assume basic card evolution has the same name for its evolutions
                    string baseEvoA = string.IsNullOrEmpty(A.BaseEvolution()) ? A.LocalizedCardName() + "_0000" : A.BaseEvolution();
                    string baseEvoB = string.IsNullOrEmpty(B.BaseEvolution()) ? B.LocalizedCardName() + "_0000" : B.BaseEvolution();
                    return string.Compare(baseEvoA, baseEvoB, StringComparison.InvariantCulture);
                });

                // When reversed, each evolution chain is reversed in place after the sort above
                if (sortingInfo.IsSortingDirectionReversed())
                {
                    // The chain key is the BaseEvolution text before its first underscore, or the
                    // card name when there is none. A basic card therefore joins its evolutions'
                    // group only when those two strings match.
                    Dictionary<string, List<ArchetypeDBCards>> evoSets = new Dictionary<string, List<ArchetypeDBCards>>();
                    
                    foreach (var card in curCollection)
                    {
                        string chainKey = string.IsNullOrEmpty(card.BaseEvolution()) ? card.LocalizedCardName() : card.BaseEvolution().Split('_').First();

                        if (evoSets.ContainsKey(chainKey))
                            evoSets[chainKey].Add(card);
                        else
                            evoSets.Add(chainKey, new List<ArchetypeDBCards>() { card });
                    }

                    foreach (var cardList in evoSets.Values)
                    {
                        // Within a chain, the order from the forward sort is flipped. For example,
                        // a chain sorted as basic, stage 1, stage 2 becomes stage 2, stage 1,
                        // basic.
                        cardList.Reverse();
                    }

                    var sortedEvo = evoSets.Values.ToList<List<ArchetypeDBCards>>();
                    // Groups are ordered by the name of their first card after the reversal.
                    sortedEvo.Sort((A, B) => string.Compare(A[0].LocalizedCardName(), B[0].LocalizedCardName(), StringComparison.InvariantCulture));
                    // This assigns a new list, so the cached list in collectionDict keeps the
                    // forward order.
                    curCollection = sortedEvo.SelectMany(e => e).ToList();
                }
                break;
        }

        SetupCardStackingSortOrder();
    }

    /// <summary>
    /// Every stack gets the same order, which is chosen from the owned filter state and from
    /// whether the card stacking setting is the default.
    /// </summary>
    private void SetupCardStackingSortOrder()
    {
        FiltersOwnedState filterState = GetFiltersOwnedState();

        for (int i = 0; i < curCollection.Count; ++i)
        {
            ArchetypeDBCards.ArchetypeSortOrder curOrder = ArchetypeDBCards.ArchetypeSortOrder.RARITY_OWNED_ONLY;

            bool isDefaultSorting = sortingInfo.GetCardStackingInfo().IsDefault();
            switch(filterState)
            {
                case FiltersOwnedState.ALL:
                    curOrder = isDefaultSorting
                        ? ArchetypeDBCards.ArchetypeSortOrder.OWNED_RARITY_UNOWNED         //Owned first (rarest to lowest), e.g. !owned, !oneOfEach, quantity, rarity
                        : ArchetypeDBCards.ArchetypeSortOrder.RARITY_OWNED_UNOWNED;        //Final sort becomes rarity first, owned second, e.g. !oneOfEach, rarity, !owned, quantity
                    break;
                    
                case FiltersOwnedState.OWNED:
                    curOrder = isDefaultSorting 
                        ? ArchetypeDBCards.ArchetypeSortOrder.OWNED_RARITY_OWNED_ONLY      //Owned first (rarest to lowest), e.g. quantity, rarity
                        : ArchetypeDBCards.ArchetypeSortOrder.RARITY_OWNED_ONLY;           //Final sort becomes rarity first, owned second, e.g. rarity, !owned, quantity
                    break;

                case FiltersOwnedState.UNOWNED:
                    curOrder = isDefaultSorting
                        ? ArchetypeDBCards.ArchetypeSortOrder.OWNED_RARITY_UNOWNED_ONLY   //Owned first (rarest to lowest), e.g. !oneofeach, !owned, quanitty, rarity
                        : ArchetypeDBCards.ArchetypeSortOrder.RARITY_UNOWNED_ONLY;        //Final sort becomes rarity first, owned second, e.g. rarity, !owned, !oneOfEach, quantity
                    break;
            }

            curCollection[i].SetSortOrder(curOrder);
        }
    }

    /// <summary>
    /// Splits curCollection at the two indices and sorts each of the three blocks by name on its
    /// own. It requires 0 ≤ ind1 ≤ ind2 ≤ Count, because GetRange throws otherwise.
    /// </summary>
    private void SortStagesAlphabetically(int ind1, int ind2)
    {
        List<ArchetypeDBCards> leadingBlock = curCollection.GetRange(0, ind1).ToList();
        List<ArchetypeDBCards> middleBlock = curCollection.GetRange(ind1, ind2-ind1).ToList();
        List<ArchetypeDBCards> trailingBlock = curCollection.GetRange(ind2, curCollection.Count-ind2).ToList();

        // The blocks are copies, so clearing the list here loses nothing before they are appended
        // back.
        curCollection.Clear();

        leadingBlock.Sort((e1, e2) =>
        {
            return string.Compare(e1.LocalizedCardName(), e2.LocalizedCardName(), StringComparison.InvariantCulture);
        });

        middleBlock.Sort((e1, e2) =>
        {
            return string.Compare(e1.LocalizedCardName(), e2.LocalizedCardName(), StringComparison.InvariantCulture);
        });

        trailingBlock.Sort((e1, e2) =>
        {
            return string.Compare(e1.LocalizedCardName(), e2.LocalizedCardName(), StringComparison.InvariantCulture);
        });

        curCollection.AddRange(leadingBlock);
        curCollection.AddRange(middleBlock);
        curCollection.AddRange(trailingBlock);
    }

    private void CreateCardStacks(IEnumerable<ArchetypeDBCards> coll)
    {
        // The scroller receives the whole sorted collection with the drag parent and the deck
        // controller.
        contentWindow.SetupScroller(coll, dragParent, deckController);
    }

    private void DestroyCardStacks()
    {
        foreach (CardStubParts cardInDeck in curStacks)
        {
            Destroy(cardInDeck.gameObject);
        }
        curStacks.Clear();
    }

    public void PopulateCollectionByCategory(CardCategory newCategory)
    {
        Populate(BuildQueryByCategory(newCategory));
    }

    /// <summary>
    /// Re-sorts the data already held in memory and rebuilds the scroller, without running a new
    /// query.
    /// </summary>
    public void OnSortingChanged()
    {
        DestroyCardStacks();
        SortCurrentCollection();
        CreateCardStacks(curCollection);
    }

    public void SetShowUnimplemented(bool show)
    {
        showUnimplemented = show;
    }
    
    private string BuildQueryByCategory(CardCategory category)
    {
        return MonoSingleton<CardFiltersDataManager>.instance.CardFilters.BuildCardFilterQueryForCategoryAndTextSearch(category, currentTextSearch.ToString());
    }

    public void AddCollectionChangedCallback(CollectionChangedCallback onCollectionChanged)
    {
        // Removing the handler first keeps a repeated registration from making it fire twice.
        OnCollectionChanged -= onCollectionChanged;
        OnCollectionChanged += onCollectionChanged;
    }

    public int GetCurrentCollectionAmount()
    {
        return curCollection.Count;
    }

    public int GetCardIndex(ArchetypeDBCards cards)
    {
        // Matches by archetype ID and returns -1 when no stack matches.
        return curCollection.FindIndex(stack => stack.archetypeId == cards.archetypeId);
    }

    public int GetCardIndex(int archetypeId)
    {
        return curCollection.FindIndex(stack => stack.archetypeId == archetypeId);
    }

	// Get the status of the Owned, Unowned and All filters
    private enum FiltersOwnedState { OWNED, UNOWNED, ALL };
    /// <summary>
    /// The first option, in GetAllOptions order, that is switched on and matches one of the three
    /// IDs, compared case-insensitively, decides the state. If none matches, the result is ALL.
    /// </summary>
    private static FiltersOwnedState GetFiltersOwnedState()
    {
	    for(int i = 0; i < MonoSingleton<CardFiltersDataManager>.instance.CardFilters.GetAllOptions().Count; ++i)
	    {
		    var option = MonoSingleton<CardFiltersDataManager>.instance.CardFilters.GetAllOptions()[i];
		    if(string.Compare(option.optionId, "ui_filters_all_cards", StringComparison.OrdinalIgnoreCase) == 0 && option.GetOptionState() == true)
			    return FiltersOwnedState.ALL;
		    if(string.Compare(option.optionId, "ui_filters_owned_cards", StringComparison.OrdinalIgnoreCase) == 0 && option.GetOptionState() == true)
			    return FiltersOwnedState.OWNED;
		    if(string.Compare(option.optionId, "ui_filters_unowned_cards", StringComparison.OrdinalIgnoreCase) == 0 && option.GetOptionState() == true)
			    return FiltersOwnedState.UNOWNED;
	    }
	    return FiltersOwnedState.ALL;
    }

    public KeyValuePair<ArchetypeDBCards, int> GetPreviousCard(ArchetypeDBCards currentCard, int currentCardIndex)
    {
        // Wraps around: with 5 stacks, index 0 gives 4. The collection must not be empty, or the
        // index is -1.
        var i = currentCardIndex == 0 ? curCollection.Count - 1 : currentCardIndex - 1;
        return new KeyValuePair<ArchetypeDBCards, int>(curCollection[i], i);
    }

    public KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentCard, int currentCardIndex)
    {
        // Wraps around: with 5 stacks, index 4 gives 0. With an empty collection, the modulo
        // divides by zero.
        var i = (currentCardIndex+1) % curCollection.Count;
        return new KeyValuePair<ArchetypeDBCards, int>(curCollection[i], i);
    }

    /// <summary>
    /// Resolves the card ID to its archetype stack index and asks the scroller for that button. It
    /// does nothing when the card or its stack is not found.
    /// </summary>
    public void GetCardButton(string id, Action<CardStubParts> getCardAction)
    {
        CardDataRow cardInfo = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(id);
        if (cardInfo != null)
        {
            int index = GetCardIndex(cardInfo.ArchetypeID);
            if (index > -1)
            {
                contentWindow.GetCardButton(index, id, getCardAction);
            }
        }
    }

    public void SetFtueDrop(UnityAction ftueDrop)
    { 
        contentWindow.SetFtueDrop(ftueDrop);
    }
}

using static CardFiltersData;
using System.Collections.Generic;
using System.Linq;
using System;
using MatchLogic;
using Newtonsoft.Json;
using Rainier.Deck.DeckValidation;
using LANNOLIX.Localization;
using System.Text;

[Serializable]
public class CardFiltersData
{
    /// <summary>
    /// Filter groups form a tree. MULTI_GROUP nodes hold child groups in multiGroup, and
    /// single-group nodes hold toggle options in filterGroupOptions. Each node's query joins its
    /// parts with filterLogicOperator.
    /// </summary>
    public class CardFilterGroup
    {
        public enum CardFilterGroupType
        {
            MULTI_GROUP,
            SINGLE_GROUP,
            SINGLE_GROUP_ENERGY,
            SINGLE_GROUP_GENERATED_FORMAT
        }

        public string groupTitleId;
        public CardFilterGroupType groupType;
        //Determines the # of items which will be shown when the filter group is not expanded.
        public int numShownDefault;
        //Determines whether the expanded UI will show select/deselect all button or radio buttons...
        public bool useUniqueSelection;
        public List<CardCategory> applicableCategories = new List<CardCategory>();

        //Determines if all options in the filter group can be off... Some filters require at least one option
        //to be active like format and category.
        public bool allowNoneSelected = true;

        //Operator to use between filterGroupOptions.
        public CardFilterElement filterLogicOperator;

        public CardFilterOption[] filterGroupOptions;

        public CardFilterGroup[] multiGroup;

        //This gets assigned during runtime
        [JsonIgnore]
        int groupIndex = 0;

        public int GetGroupIndex()
        {
            return groupIndex;
        }

        public void SetGroupIndex(int ind)
        {
            groupIndex = ind;
        }

        /// <summary>
        /// Yields at most one builder per node. Single groups whose applicableCategories lack the
        /// category yield nothing, so they drop out of the parent query. Because builders are
        /// cached per groupIndex, two groups that share an index would overwrite each other's text.
        /// </summary>
        public IEnumerable<StringBuilder> BuildQueryFromFilters(CardCategory category)
        {
            switch (groupType)
            {
                case CardFilterGroupType.MULTI_GROUP:
                    {
                        StringBuilder builder = GetCachedQueryStringBuilder(groupIndex);
                        builder.Clear();
                        if (multiGroup == null)
                        {
                            yield return builder;
                        }
                        else
                        {
                            int index = 0;
                            foreach (var group in multiGroup)
                            {
                                foreach (var queryForEachFilter in group.BuildQueryFromFilters(category))
                                {
                                    // Empty child queries are skipped, so that no operator is left
                                    // dangling between parts.
                                    if (queryForEachFilter.Length <= 0)
                                        continue;

                                    if (index == 0)
                                    {
                                        builder.Append(queryForEachFilter);
                                        ++index;
                                    }
                                    else
                                    {
                                        builder.Append(" ");
                                        builder.Append(filterLogicOperator.queryPart);
                                        builder.Append(" ");
                                        builder.Append(queryForEachFilter);
                                        ++index;
                                    }
                                }
                            }
                        }

                        if (builder.Length > 0)
                        {
                            // Wrapped only when something was appended, so a parent never receives
                            // "()". For example, two children "(a)" and "(b)" joined by AND give
                            // "((a) AND (b))".
                            builder.Insert(0, "(");
                            builder.Append(")");
                        }
                        yield return builder;
                    }
                    break;

                case CardFilterGroupType.SINGLE_GROUP:
                case CardFilterGroupType.SINGLE_GROUP_ENERGY:
                    {
                        if (!applicableCategories.Contains(category))
                        {
                            yield break;
                        }

                        StringBuilder builder = GetCachedQueryStringBuilder(groupIndex);
                        builder.Clear();
                        if (filterGroupOptions == null)
                        {
                            yield return builder;
                        }
                        else
                        {
                            int index = 0;
                            foreach (var filterOption in filterGroupOptions)
                            {
                                if (!filterOption.GetOptionState())
                                    continue;

                                // Only options whose bit is set are added. With none selected, the
                                // builder stays empty and no parentheses are added.
                                if (index == 0)
                                {
                                    builder.Append("(");
                                    builder.Append(filterOption.queryPart);
                                    ++index;
                                }
                                else
                                {
                                    builder.Append(" ");
                                    builder.Append(filterLogicOperator.queryPart);
                                    builder.Append(" ");
                                    builder.Append(filterOption.queryPart);
                                    ++index;
                                }
                            }

                            if (index > 0)
                            {
                                builder.Append(")");
                            }
                        }
                        yield return builder;
                    }
                    break;
            }
        }

        /// <summary>
        /// A MULTI_GROUP with a null multiGroup, or a single group with a null option array, yields
        /// null rather than nothing. Callers that walk this sequence get a null element.
        /// </summary>
        public IEnumerable<CardFilterGroup> GetAllSingleGroups()
        {
            switch (groupType)
            {
                case CardFilterGroupType.MULTI_GROUP:
                    {
                        if (multiGroup == null)
                        {
                            yield return null;
                        }
                        else
                        {
                            foreach (CardFilterGroup group in multiGroup)
                            {
                                foreach (CardFilterGroup subGroup in group.GetAllSingleGroups())
                                {
                                    yield return subGroup;
                                }
                            }
                        }
                    }
                    break;
                // A generated-format group counts as a single group even before its options exist.
                // After GenerateFormatFilters it becomes a SINGLE_GROUP.
                case CardFilterGroupType.SINGLE_GROUP_GENERATED_FORMAT:
                    yield return this;
                    break;
                case CardFilterGroupType.SINGLE_GROUP:
                case CardFilterGroupType.SINGLE_GROUP_ENERGY:
                    {
                        if (filterGroupOptions == null)
                        {
                            yield return null;
                        }
                        else
                        {
                            yield return this;
                        }
                    }
                    break;
            }

        }

        public IEnumerable<CardFilterGroup> GetAllMultiGroups()
        {
            switch (groupType)
            {
                case CardFilterGroupType.MULTI_GROUP:
                    {
                        yield return this;
                        // Unlike the other walks, this one has no null check on multiGroup.
                        foreach (CardFilterGroup group in multiGroup)
                        {
                            foreach (CardFilterGroup subGroup in group.GetAllMultiGroups())
                            {
                                yield return subGroup;
                            }
                        }
                    }
                    break;
                default:
                    yield break;
            }
        }

        /// <summary>
        /// As in GetAllSingleGroups, a null child array yields one null entry. The order of this
        /// walk fixes each option's bit index.
        /// </summary>
        internal IEnumerable<CardFilterOption> GetAllOptions()
        {
            switch (groupType)
            {
                case CardFilterGroupType.MULTI_GROUP:
                    {
                        if (multiGroup == null)
                        {
                            yield return null;
                        }
                        else
                        {
                            foreach (CardFilterGroup group in multiGroup)
                            {
                                foreach (CardFilterOption option in group.GetAllOptions())
                                {
                                    yield return option;
                                }
                            }
                        }
                    }
                    break;
                case CardFilterGroupType.SINGLE_GROUP:
                case CardFilterGroupType.SINGLE_GROUP_ENERGY:
                case CardFilterGroupType.SINGLE_GROUP_GENERATED_FORMAT:
                    {
                        if (filterGroupOptions == null)
                        {
                            yield return null;
                        }
                        else
                        {
                            foreach (CardFilterOption option in filterGroupOptions)
                            {
                                yield return option;
                            }
                        }
                    }
                    break;
            }
        }
    }

    public class CardFilterElement
    {
        //Schema:
        //Text in all caps: SQL operator keyword
        //Text in numerals and/or lowercase: Card DB column name
        //1: Open Parenthesis
        //2: Closed Parenthesis
        //% (Can be appended with an adjacent character): Wildcard... Check SQL documentation for usage.
        //Quotation Marks ('text here'): Value being checked against
        //: Combines text into a larger string for querying.
        public string queryPart;
    }

    public class CardFilterOption : CardFilterElement
    {
        public enum CardFilterOptionType
        {
            OPTION_LABEL_TOGGLE,
            OPTION_ENERGY_TOGGLE,
        }
        public string optionId;
        public CardFilterOptionType optionType;

        //This gets dynamically generated at runtime.
        [JsonIgnore]
        int optionIndex = 0;

        public void SetOptionIndex(int index)
        {
            optionIndex = index;
        }

        public int GetOptionIndex()
        {
            return optionIndex;
        }
        public void SetOptionState(bool state)
        {
            CardFiltersData.SetOptionState(optionIndex, state);
        }

        public bool GetOptionState()
        {
            return CardFiltersData.GetOptionState(optionIndex);
        }

        public bool GetDefaultOptionState()
        {
            return CardFiltersData.GetDefaultOptionState(HUBGameModeController.gameMode, optionIndex);
        }
    }

    //Retrieved from manifest.json @ StreamingAssets
    [JsonProperty]
    CardFilterGroup cardFiltersData;

    [JsonProperty]
    Dictionary<CardCategory, string> queriesByCategory;

    [JsonProperty]
    string textSearchFormattedQuery;

    /// <summary>
    /// These defaults and the runtime states are static, so every CardFiltersData instance shares
    /// one set of option bits.
    /// </summary>
    [JsonProperty]
    static long[] defaultOptionStates;

    [JsonProperty]
    static long[] defaultExpandedOptionStates;

    /// <summary>
    /// One builder is kept per group index and reused on every query build. Text from an earlier
    /// build is only valid until the same group builds again.
    /// </summary>
    private static Dictionary<int, StringBuilder> queryBuilderCache = new Dictionary<int, StringBuilder>();
    protected static StringBuilder GetCachedQueryStringBuilder(int index)
    {
        if (!queryBuilderCache.ContainsKey(index))
        {
            queryBuilderCache.Add(index, new StringBuilder());
        }

        return queryBuilderCache[index];
    }

    /// <summary>
    /// These shared builders make query building non-reentrant. The returned strings are copied out
    /// with ToString before the builders are reused.
    /// </summary>
    static StringBuilder finalStringBuilder = new StringBuilder();
    static StringBuilder textSearchQueryBuilder = new StringBuilder();
    static StringBuilder searchTextStringBuilder = new StringBuilder();

    static long[] optionStates;
    static long[] prevOptionStates;

    //Each option can be identified by an index. This function sets the state of a given option.
    protected static void SetOptionState(int index, bool state)
    {
        //64 = 2^6, or the number of overall bits in a long.
        int bitSize = 64;
        //Finding Long array index: index / 64
        int arrayIndex = index / bitSize;
        //Finding Bit Mask: index - (arrayIndex * 64)
        int arrayMask = index - (arrayIndex * bitSize);

        if (state)
        {
            /* shifting bits:
                when (1 << 0): 0000 0000 -> 0000 0001 = 1
                when (1 << 1): 0000 0000 -> 0000 0010 = 2
                when (1 << 2): 0000 0000 -> 0000 0100 = 4
            etc...
            */

            // Bitwise OR assignment uses singular pipe, here applied to turn a bit "on".
            optionStates[arrayIndex] |= (1L << arrayMask);
        }
        else
        {
            // Bitwise AND assignment uses singular ampersand, here applied to turning a bit "off":
            optionStates[arrayIndex] &= ~(1L << arrayMask);
        }
    }

    //Determine if a given option is on or off given its index.
    protected static bool GetOptionState(int index)
    {
        //64 = 2^6, or the number of overall bits in a long.
        int bitSize = 64;
        //Finding Long array index: index / 64
        int arrayIndex = index / bitSize;
        //Finding Bit Mask: index - (arrayIndex * 64)
        int arrayMask = index - (arrayIndex * bitSize);

        // Throws if optionStates has not been created yet by CalculateOptionIndices, or if the
        // index is beyond its length.
        return (optionStates[arrayIndex] & (1L << arrayMask)) != 0;
    }

    //Determine the default on/off state for a given option given its index.
    protected static bool GetDefaultOptionState(GameMode gameMode, int index)
    {
        //64 = 2^6, or the number of overall bits in a long.
        int bitSize = 64;
        //Finding Long array index: index / 64
        int arrayIndex = index / bitSize;
        //Finding Bit Mask: index - (arrayIndex * 64)
        int arrayMask = index - (arrayIndex * bitSize);
        return (GetDefaultOptionsForMode(gameMode)[arrayIndex] & (1L << arrayMask)) != 0;
    }

    // Get the default states for the collection and deckbuilder, or for the condensed series deck builder depending on gameMode.
    private static long[] GetDefaultOptionsForMode(GameMode gameMode)
    {
        // MODE_CONDENSED uses the expanded defaults. Every other mode uses defaultOptionStates.
        return gameMode == GameMode.MODE_CONDENSED ? defaultExpandedOptionStates : defaultOptionStates;
    }

    //For retrieving the option states for a deck as a whole.
    public static long[] GetCurrentOptionStates()
    {
        // Returns the live array rather than a copy, so changes made through it change the filter
        // state.
        return optionStates;
    }

    //We need this because we weren't do custom serialization to flag certain fields as
    //runtime-only (to be recalculated and ignored when de/serializing), and some of these values
    //are dynamically generated at runtime (option states bitmask and indices).
    public void InitializeRuntimeData()
    {
        // Order matters. Format options must be generated before indices are assigned, or the
        // generated options would get no bits.
        GenerateRuntimeFilterGroups();
        CalculateOptionIndices();
        CalculateOptionGroupIndices();
    }

    //Call at startup and on mode changes to set the appropriate options
    public void SetDefaultOptionStates(GameMode gameMode = GameMode.MODE_COLLECTION)
    {
        long[] defaultOptions = GetDefaultOptionsForMode(gameMode);
        // If the lengths differ, the states are left as they are rather than partly copied.
        if (optionStates.Length == defaultOptions.Length)
        {
            for (int i = 0; i < defaultOptions.Length; ++i)
            {
                optionStates[i] = defaultOptions[i];
            }
        }
    }

    public IEnumerable<CardFilterGroup> GetAllGroups()
    {
        return cardFiltersData.GetAllSingleGroups();
    }

    public List<CardFilterOption> GetAllOptions()
    {
        return cardFiltersData.GetAllOptions().ToList();
    }

    //NOTE: Care should be taken at the card modal level.
    //If you're changing filters on a grid that's previously been used to view cards,
    //you should call this function with the default category rather than using the
    //prior categories' query value, or validate another way that the prior query is still
    //valid. For instance, if the first set of filters for a grid were cards in a deck, and the
    //deck happened to only contain Daldedor cards, changing to the Trainer category would be
    //problematic, so it'd be best to just pass in the default category each time the filters
    //were opened to prevent this issue.
    public string BuildCardFilterQueryForCategoryAndTextSearch(CardCategory category, string textSearch)
    {
        finalStringBuilder.Clear();
        // Only the first yielded builder is used. When the root yields nothing, First throws.
        StringBuilder filterInfo = cardFiltersData.BuildQueryFromFilters(category).First();
        if (filterInfo != null)
        {
            if (filterInfo.Length == 0)
            {
                // The category clause always leads. For example, category query "q" and filters
                // "(f)" give "q AND (f)", and the text search is then added with another " AND ".
                finalStringBuilder.Append(GetCardCategoryQuery(category));
            }
            else
            {
                finalStringBuilder.Append(GetCardCategoryQuery(category));
                finalStringBuilder.Append(" AND ");
                finalStringBuilder.Append(filterInfo);
            }
        }

        string textSearchResult = BuildTextSearchQuery(textSearch);
        if (!string.IsNullOrEmpty(textSearchResult))
        {
            finalStringBuilder.Append(" AND ");
            finalStringBuilder.Append(textSearchResult);
        }

        return finalStringBuilder.ToString();
    }

    //Builds a stringified version of the accent designator dictionary in strings.json alongside the stringified user input.
    public string BuildTextSearchQuery(string searchText)
    {
        if (string.IsNullOrEmpty(searchText))
        {
            return "";
        }

        // textSearchFormattedQuery uses {0} for the upper-case substitution language and {1} for
        // the escaped text. Braces in that template must stay in string.Format syntax.
        string substitutionLanguage = LocalizationManager.Instance.GetSubstitutionLanguage("cards").ToUpper();
        textSearchQueryBuilder.Clear();
        textSearchQueryBuilder.Append(string.Format(textSearchFormattedQuery, substitutionLanguage, EscapeLikeValue(searchText)));
        return textSearchQueryBuilder.ToString();
    }

    //Take thed raw user text input and turn ' signs or % symbols into something 
    //presentable for SQL queries. Idea is to engage in "Stringify"...
    private static StringBuilder EscapeLikeValue(string valueWithoutWildcards)
    {
        searchTextStringBuilder.Clear();
        for (var i = 0; i < valueWithoutWildcards.Length; i++)
        {
            var c = valueWithoutWildcards[i];
            if (c == '*' || c == '%' || c == '[' || c == ']')
            {
                searchTextStringBuilder.Append("[").Append(c).Append("]");
            }
            else if (c == '\'')
            {
                searchTextStringBuilder.Append("''");
            }
            else
            {
                searchTextStringBuilder.Append(c);
            }
        }
        return searchTextStringBuilder;
    }

    public string GetCardCategoryQuery(CardCategory category)
    {
        if (queriesByCategory.ContainsKey(category))
        {
            return queriesByCategory[category];
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Reports whether anything changed since the last call and also records the current state, so
    /// a second call without further changes returns false.
    /// </summary>
    public bool HasFilterStateChanged()
    {
        bool changed = false;
        for (int i = 0; i < optionStates.Length; ++i)
        {
            if (prevOptionStates[i] != optionStates[i])
            {
                prevOptionStates[i] = optionStates[i];
                changed = true;
            }
        }

        return changed;
    }

    public bool IsSetToDefaultOptionState()
    {
        long[] defaultOptions = GetDefaultOptionsForMode(HUBGameModeController.gameMode);
        if (optionStates.Length == defaultOptions.Length)
        {
            for (int i = 0; i < defaultOptions.Length; ++i)
            {
                if (optionStates[i] != defaultOptions[i])
                    return false;
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    //Because the current serialization is being done with the newtonsoft library, we need
    //to seed some things that are normally child/grandchild variables so we don't have to
    //recalculate ALL of the query elements (no need to recalculate queries that don't change or
    //haven't changed yet). That would be wasteful, and we'd need to figure out a way to pass
    //variables 'backwards' (since recursion typically only passes a single variable which defaults
    //to the prior method's starting value).
    void GenerateRuntimeFilterGroups()
    {
        foreach (CardFilterGroup group in this.GetAllGroups())
        {
            CardFilterGroup.CardFilterGroupType type = group.groupType;
            switch (type)
            {
                case CardFilterGroup.CardFilterGroupType.SINGLE_GROUP_GENERATED_FORMAT:
                    GenerateFormatFilters(group);
                    break;
                default:
                    break;
            }
        }
    }

    //Procedurally Generate format filter options.
    void GenerateFormatFilters(CardFilterGroup group)
    {
        // The group is rewritten in place as an ordinary single group with three options: all,
        // standard and expanded. The "0=0" query for "all" matches every row.
        group.groupType = CardFilterGroup.CardFilterGroupType.SINGLE_GROUP;
        group.filterGroupOptions = new CardFilterOption[]
        {
            new CardFilterOption
            {
                optionType = CardFilterOption.CardFilterOptionType.OPTION_LABEL_TOGGLE,
                optionId = "ui_filters_format_all",
                //Necessary since no sql clause exists nor will make sense for the 'all' filter
                queryPart = "0=0",
            },
            new CardFilterOption
            {
                optionType = CardFilterOption.CardFilterOptionType.OPTION_LABEL_TOGGLE,
                optionId = "ui_filters_format_standard",
                queryPart = Rainier.Deck.DeckValidation.DeckValidationUtils.GetFormatValidityQuery(SharedSDKUtils.DeckFormat.Standard.ToString().ToLower()),
            },
            new CardFilterOption
            {
                optionType = CardFilterOption.CardFilterOptionType.OPTION_LABEL_TOGGLE,
                optionId = "ui_filters_format_expanded",
                queryPart = Rainier.Deck.DeckValidation.DeckValidationUtils.GetFormatValidityQuery(SharedSDKUtils.DeckFormat.Expanded.ToString().ToLower()),
            }
        };
    }

    /// <summary>
    /// Single groups are numbered first and then multi groups, continuing the same counter, so
    /// every group gets its own StringBuilder cache slot. Nothing is numbered when the root has no
    /// multiGroup.
    /// </summary>
    void CalculateOptionGroupIndices()
    {
        if (cardFiltersData != null && cardFiltersData.multiGroup != null)
        {
            int index = 0;

            //Sets the index for each of the _radio_ filter control instances. Uncertain if each
            //filter index must be unique, but it should be for consistency...
            foreach (CardFilterGroup group in cardFiltersData.GetAllSingleGroups())
            {
                group.SetGroupIndex(index);
                ++index;
            }

            //May not be necessary -- uncertain.
            foreach (CardFilterGroup group in cardFiltersData.GetAllMultiGroups())
            {
                group.SetGroupIndex(index);
                ++index;
            }
        }
    }

    void CalculateOptionIndices()
    {
        if (cardFiltersData != null && cardFiltersData.multiGroup != null)
        {
            int index = 0;

            //Sets the index for each of the _toggle_ filter control instances...
            //Needed to correctly tie filter states to filter elements.
            foreach (CardFilterOption option in cardFiltersData.GetAllOptions())
            {
                option.SetOptionIndex(index);
                ++index;
            }

            //Each long holds the states of 64 options.
            int arrayLength = Math.Max(1, index / 64 + 1);

            if (optionStates == null)
            {
                optionStates = new long[arrayLength];
            }
            if (prevOptionStates == null)
            {
                prevOptionStates = new long[arrayLength];
            }
        }
    }
}

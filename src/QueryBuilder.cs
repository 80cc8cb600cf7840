/*
 * Builds filter strings for card searches by combining set-ID LIKE patterns with category and text
 * clauses supplied by the card filter data.
 */
using UnityEngine;
using RainierClientSDK;

public static class QueryBuilder
{
    public static string GetQueryByCategory(CardCategory category)
    {
        CardFiltersData filters = CardFiltersDataManager.instance.CardFilters;
        return filters.GetCardCategoryQuery(category);
    }

    public static string GetQueryBySet(string setId)
    {
        // An empty set ID yields an empty string so callers can skip the set filter.
        if (string.IsNullOrEmpty(setId))
        {
            return "";
        }

        // Matches both the set and its R-suffixed variant. Example: "SM1" gives ([cardId] like
        // '%sm1r_%' OR [cardId] like '%sm1_%').
        string overcharge = setId + "R";
        return "(" + GetQueryBySetRaw(overcharge) + " OR " + GetQueryBySetRaw(setId) + ")";
    }

    private static string GetQueryBySetRaw(string setId)
    {
        // Single quotes are doubled so the ID stays inside the string literal. The trailing _
        // requires at least one character after the set ID.
        return "[cardId] like '%" + setId.ToLower().Replace("'", "''") + "_%'";
    }

    public static string GetQueryBySet(string setId, CardCategory category)
    {
        string setQuery = GetQueryBySet(setId);
        if (category != CardCategory.All)
        {
            return "(" + setQuery + ") AND (" + GetQueryByCategory(category) + ")";
        }
        return setQuery;
    }

    public static string GetTextSearchQuery(string searchText)
    {
        CardFiltersData filters = CardFiltersDataManager.instance.CardFilters;
        return filters.BuildTextSearchQuery(searchText);
    }
}

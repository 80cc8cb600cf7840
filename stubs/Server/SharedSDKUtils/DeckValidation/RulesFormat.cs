// Stand-in for the shared SDK library: a format's deck rules and the card query that decides which cards it allows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CardDatabase.DataAccess;
using SharedLogicUtils.Config;
using SharedLogicUtils.source.DeckValidation;

namespace SharedSDKUtils.DeckValidation
{
    // ruleLocID names the kind: "size_rule" (exact deck size), "card_count_rule" (most copies of one card name
    // among the cards matching query, all cards when query is empty), "basic_rule" (at least count cards matching query).
    public class DeckRule
    {
        public string ruleLocID;
        public int count;
        public string query;
    }

    public class RulesFormat
    {
        public DeckFormat format;
        public List<DeckRule> deckRules = new List<DeckRule>();
        public string validCardsForFormatQuery;

        private readonly Dictionary<(DataTable, string), HashSet<DataRow>> matches = new Dictionary<(DataTable, string), HashSet<DataRow>>();

        // Whether the query selects the card's row; the selected rows are worked out once per table and query.
        internal bool Matches(string query, CardDataRow card)
        {
            var row = card.GetDeprecatedSourceDataRow();
            if (row == null)
            {
                return false;
            }
            lock (matches)
            {
                if (!matches.TryGetValue((row.Table, query), out var set))
                {
                    set = new HashSet<DataRow>(row.Table.Select(query));
                    matches[(row.Table, query)] = set;
                }
                return set.Contains(row);
            }
        }

        public bool IsCardValidForFormat(CardDataRow card)
        {
            if (string.IsNullOrEmpty(validCardsForFormatQuery))
            {
                throw new InvalidOperationException($"format {format} has no card validity query");
            }
            return Matches(validCardsForFormatQuery, card);
        }

        // Reloads the rules from the format's rule document and forgets the worked-out card matches.
        public async Task BuildDataForValidationAsync(IConfigLoader configLoader, IRulesDocIdProvider rulesDocIdProvider)
        {
            string docId = rulesDocIdProvider.GetRuleDocId(format);
            var latest = docId == null ? null : await configLoader.GetValueAsync<RulesFormat>(docId, "rules");
            if (latest != null && latest.format == format)
            {
                deckRules = latest.deckRules ?? deckRules;
                validCardsForFormatQuery = latest.validCardsForFormatQuery;
            }
            lock (matches)
            {
                matches.Clear();
            }
        }
    }

    // Kept for the JSON ahead-of-time type list; deck rules are read with the default contract.
    public class DeckRuleConverter
    {
    }
}

using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config;
using StandInServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 36: collection filter, sort and search.
    public class CollectionTests : EngineTest
    {
        private const string Filters = @"{
            cardFiltersData: { groupTitleId: 'root', groupType: 'MULTI_GROUP', filterLogicOperator: { queryPart: 'AND' }, multiGroup: [
                { groupTitleId: 'type', groupType: 'SINGLE_GROUP', applicableCategories: ['Daldedor', 'Energy', 'All'], filterLogicOperator: { queryPart: 'OR' },
                  filterGroupOptions: [ { optionId: 'type_l', queryPart: ""[cardTyping] = 'L'"" }, { optionId: 'type_r', queryPart: ""[cardTyping] = 'R'"" } ] },
                { groupTitleId: 'hp', groupType: 'SINGLE_GROUP', applicableCategories: ['Daldedor'], filterLogicOperator: { queryPart: 'OR' },
                  filterGroupOptions: [ { optionId: 'hp_high', queryPart: '[hp] >= 100' } ] } ] },
            queriesByCategory: { Daldedor: ""[category] = 'Daldedor'"", Trainer: ""[category] = 'Trainer'"", Energy: ""[category] = 'Energy'"", All: '0=0' },
            textSearchFormattedQuery: ""[{0} Card Name] LIKE '%{1}%'"",
            defaultOptionStates: [1], defaultExpandedOptionStates: [0]
        }";

        // The card_filters document as the config service hands it out (fetched as card_filters/us, read back as cardFilters/0.0).
        private CardFiltersDataManager StartFilters()
        {
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (string id in new[] { "card_filters_us", "cardFilters_0.0" })
                File.WriteAllText(Path.Combine(folder, id + ".json"),
                    new JObject { ["id"] = id, ["values"] = new JArray(new JObject { ["keyName"] = "cardFilters", ["content"] = JObject.Parse(Filters) }) }.ToString());
            LocalServer.Instance.ConfigLoader = new LocalConfigLoader(folder, false);

            var logs = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (t, st, ty) => { if (ty != LogType.Log) logs.Add(t + st); };
            new RainierClientSDK.ClientHandler(); // as NetworkManager sets it up
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            var configManager = config.AddComponent<ConfigManager>();
            configManager.StartCoroutine(configManager.InitializeManager());
            var db = new GameObject("CardDatabase").AddComponent<CardDatabaseManager>();
            db.StartCoroutine(db.InitializeManager());
            Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return db.isInitialized && configManager.isInitialized; }, 3000));
            var filters = new GameObject("CardFilters").AddComponent<CardFiltersDataManager>();
            Assert.True(Engine.RunUntil(() => filters.CardFilters != null, 300));
            Engine.RunFrames(2);
            Assert.True(logs.Count == 0, string.Join("\n", logs));
            return filters;
        }

        private static string[] Run(string query) =>
            CardDatabaseManager.instance.Select(query).Select(c => c.CardID.ToUpperInvariant()).OrderBy(id => int.Parse(id.Substring(4))).ToArray();

        // The collection drawer's query (PopulateCollectionDrawer.BuildQueryByCategory) for category, filter toggles and search text, run on the card database.
        [Fact]
        public void FiltersFromTheConfigDocumentNarrowTheCollectionQuery()
        {
            var filters = StartFilters().CardFilters;
            var options = filters.GetAllOptions();
            Assert.Equal(new[] { "type_l", "type_r", "hp_high" }, options.Select(o => o.optionId));
            // The deck editor sets a standard deck's defaults (lightning). (The manager's own Start never gets there: its
            // TimeGatedRequest waits forever when the config fetch completes at once, src/ProfileServiceManager.cs:104-110.)
            Assert.False(filters.IsSetToDefaultOptionState());
            filters.SetDefaultOptionStates(MatchLogic.GameMode.Standard);
            Assert.True(filters.IsSetToDefaultOptionState());
            Assert.Equal(new[] { "ST1_1", "ST1_2" }, Run(filters.BuildCardFilterQueryForCategoryAndTextSearch(CardCategory.Daldedor, "")));
            filters.HasFilterStateChanged();

            options[1].SetOptionState(true);
            options[2].SetOptionState(true);
            Assert.True(filters.HasFilterStateChanged());
            Assert.False(filters.HasFilterStateChanged());
            Assert.Equal(new[] { "ST1_2" }, Run(filters.BuildCardFilterQueryForCategoryAndTextSearch(CardCategory.Daldedor, "")));
            // The hp group does not apply to energy; the type group does.
            Assert.Equal(new[] { "ST1_5", "ST1_6" }, Run(filters.BuildCardFilterQueryForCategoryAndTextSearch(CardCategory.Energy, "")));
            // No group applies to trainers: the category alone, then the search text.
            Assert.Equal(new[] { "ST1_9", "ST1_10", "ST1_11", "ST1_12" }, Run(filters.BuildCardFilterQueryForCategoryAndTextSearch(CardCategory.Trainer, "")));
            Assert.Equal(new[] { "ST1_10" }, Run(filters.BuildCardFilterQueryForCategoryAndTextSearch(CardCategory.Trainer, "guide")));

            options[2].SetOptionState(false);
            options[1].SetOptionState(false);
            options[0].SetOptionState(false);
            // Nothing selected: the whole category.
            Assert.Equal(new[] { "ST1_1", "ST1_2", "ST1_3", "ST1_4" }, Run(filters.BuildCardFilterQueryForCategoryAndTextSearch(CardCategory.Daldedor, "")));
        }

        // Search text is taken literally: quotes and wildcard characters are escaped.
        [Fact]
        public void SearchTextEscapesQuotesAndWildcards()
        {
            StartFilters();
            Assert.Equal(new[] { "ST1_5", "ST1_6", "ST1_7" }, Run(QueryBuilder.GetTextSearchQuery("basic")));
            Assert.Empty(Run(QueryBuilder.GetTextSearchQuery("%")));
            Assert.Empty(Run(QueryBuilder.GetTextSearchQuery("*")));
            Assert.Empty(Run(QueryBuilder.GetTextSearchQuery("o'f")));
            Assert.Equal("", QueryBuilder.GetTextSearchQuery(""));
        }

        // The expansion gallery's query: a set (and its overcharge set), optionally one category.
        [Fact]
        public void SetQueryFindsTheSetsCardsOfACategory()
        {
            StartFilters();
            Assert.Equal(12, Run(QueryBuilder.GetQueryBySet("ST1")).Length);
            Assert.Equal(new[] { "ST1_9", "ST1_10", "ST1_11", "ST1_12" }, Run(QueryBuilder.GetQueryBySet("ST1", CardCategory.Trainer)));
            Assert.Empty(Run(QueryBuilder.GetQueryBySet("ST9")));
            Assert.Equal("", QueryBuilder.GetQueryBySet(""));
        }
    }
}

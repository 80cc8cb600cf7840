using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config;
using StandInServer;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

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
            var configManager = StartConfigManager();
            var db = new GameObject("CardDatabase").AddComponent<CardDatabaseManager>();
            db.StartCoroutine(db.InitializeManager());
            Assert.True(Engine.RunUntil(() => db.isInitialized && configManager.isInitialized, 3000));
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
            // Job 37: at start-up the dust manager reads the shipped dust tables and has the server dust only the cards held
        // beyond their table's cap (energy's cap is 60); the cap is then known per card.
        [Fact]
        public void StartUpDustsOnlyCardsHeldBeyondTheirCap()
        {
            var server = LocalServer.Instance;
            server.OwnedCards["st1_1"] = 6;
            server.OwnedCards["st1_5"] = 30;
            server.SignIn("token", null);
            new RainierClientSDK.ClientHandler();
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            var managers = new ManagerBase[]
            {
                config.AddComponent<ConfigManager>(), new GameObject("CardDatabase").AddComponent<CardDatabaseManager>(),
                new GameObject("PlayerInventory").AddComponent<PlayerInventoryManager>(),
                new GameObject("Dust").AddComponent<_Rainier.Scripts.Managers.Server.DustManager>()
            };
            new GameObject("CommandLine").AddComponent<LANNOLIX.Rainier.Client3rdParty.Core.CommandLineOptionsProvider>();
            foreach (var manager in managers)
            {
                manager.StartCoroutine(manager.InitializeManager());
                Assert.True(Engine.RunUntil(() => manager.isInitialized, 3000));
            }
            Assert.True(Engine.RunUntil(() => !server.OwnedCards.TryGetValue("st1_1", out int n) || n != 6, 300));

            Assert.Equal(4, server.OwnedCards["st1_1"]);
            Assert.Equal(2, server.Currencies[SharedLogicUtils.source.DataTypes.CurrencyType.Trader]);
            Assert.Equal(30, server.OwnedCards["st1_5"]);
            Assert.Equal(4, server.OwnedCards["st1_2"]);
            Assert.Equal(4, _Rainier.Scripts.Managers.Server.DustManager.GetMaxCountForCard("st1_1"));
            Assert.Equal(60, _Rainier.Scripts.Managers.Server.DustManager.GetMaxCountForCard("st1_5"));
        }

        // Rules: granted items are listed cards in database order (known before unknown), then other types by fixed rank
        // with the mystery item first; a missing grant goes last (ContentItemGrantingOverlay sorts with this).
        [Fact]
        public void GrantedItemsSortMysteryFirstCurrencyBeforeCosmeticsAndCardsByDatabaseOrder()
        {
            var db = new GameObject("CardDatabase").AddComponent<CardDatabaseManager>();
            new GameObject("Config").AddComponent<ConfigManager>();
            db.StartCoroutine(db.InitializeManager());
            Assert.True(Engine.RunUntil(() => db.isInitialized, 3000));
            GrantedItem Item(SharedLogicUtils.source.DataTypes.ItemData.ItemType type, string id = null) =>
                new GrantedItem { itemData = new SharedLogicUtils.source.DataTypes.ItemData { itemType = type, clientId = id } };
            var card = SharedLogicUtils.source.DataTypes.ItemData.ItemType.CharacterCard;
            var items = new System.Collections.Generic.List<GrantedItem>
            {
                Item(card, "no_such_card"), null, Item(card, "st1_2"), Item(SharedLogicUtils.source.DataTypes.ItemData.ItemType.Board),
                Item(SharedLogicUtils.source.DataTypes.ItemData.ItemType.Gem), Item(card, "st1_1"), Item(SharedLogicUtils.source.DataTypes.ItemData.ItemType.Mystery)
            };

            items.Sort(ContentItemSorting.Compare);

            Assert.Equal(new[] { "Mystery", "Gem", "Board", "CharacterCard:st1_1", "CharacterCard:st1_2", "CharacterCard:no_such_card", "null" },
                items.Select(i => i == null ? "null" : i.itemData.itemType + (i.itemData.clientId == null ? "" : ":" + i.itemData.clientId)));
        }
    }
}

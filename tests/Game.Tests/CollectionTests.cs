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
    // Collection filter, sort and search.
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

        // From a returning player's hub, by clicks: the starter deck opened in the deck editor, whose collection drawer
        // lists the category its tab picks (four creatures, then four trainers; one tab on at a time, the one on not clicked
        // off; the creatures again when their tab is picked again), narrowed by the filter picked in the overlay the filter button
        // opens (lightning creatures; the type filter does not cover trainers) and by the search text typed; a text no card has
        // lists none.
        [Fact]
        public void EditorCollectionListsTheTabsCategoryNarrowedByFilterAndSearch()
        {
            LocalServer.Instance.ReadNews.Add("news_1");
            var hub = Hub();
            var errors = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + stack); };
            var decks = hub.deckSelectController;
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == decks).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));
            Click(decks.GetDeckList().ActiveDeckEntries.Single(e => e.storedDeck.id == "starter-deck").GetComponent<UnityEngine.UI.Button>());
            Click(decks.GetDeckPanel().editDeckButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.editDeckController && !hub.navBusy, 60));
            var drawer = hub.editDeckController.CollectionDrawer;
            string[] Listed() { Engine.RunFrames(30); return drawer.GetComponentsInChildren<CardStubParts>().Select(c => c.cardId).OrderBy(id => id).ToArray(); }

            UnityEngine.UI.Toggle Tab(string name) => hub.editDeckController.GetComponentsInChildren<UnityEngine.UI.Toggle>().Single(t => t.name == name);
            var creatures = new[] { "st1_1", "st1_2", "st1_3", "st1_4" };
            var trainers = new[] { "st1_10", "st1_11", "st1_12", "st1_9" };

            Assert.Equal(creatures, Listed());
            Click(Tab("Trainer"));
            Assert.Equal(trainers, Listed());
            Assert.Equal((false, true, false), (Tab("Daldedor").isOn, Tab("Trainer").isOn, Tab("Trainer").interactable));
            Click(Tab("Daldedor"));
            Assert.Equal(creatures, Listed());
            Click(drawer.filterButton);
            Engine.RunFrames(30);
            var overlay = hub.editDeckController.GetComponentInChildren<SortingFilterOverlay>();
            Click(overlay.GetComponentsInChildren<FilterToggleParts>().Single(t => t.GetCardFilterOption().optionId == "filter_type_l").improvedToggle.MyToggle);
            Assert.Equal(new[] { "st1_1", "st1_2" }, Listed());
            Click(drawer.filterButtonApplied);
            Engine.RunFrames(30);
            Assert.False(overlay.gameObject.activeSelf);
            Click(Tab("Trainer"));
            Assert.Equal(trainers, Listed());
            drawer.textSearchField.text = "guide";
            Assert.Equal(new[] { "st1_10" }, Listed());
            drawer.textSearchField.text = "zzz";
            Assert.Empty(Listed());
            Assert.Equal(0, drawer.GetCurrentCollectionAmount());
            Assert.Empty(errors);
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
            // At start-up the dust manager reads the shipped dust tables and has the server dust only the cards held
        // beyond their table's cap (energy's cap is 60); the cap is then known per card. A held card the client's card
        // compendium does not know (a newer set's) is left alone and does not stop the check.
        [Theory]
        [InlineData(null)]
        [InlineData("st2_1")]
        public void StartUpDustsOnlyCardsHeldBeyondTheirCap(string unknownCard)
        {
            var server = LocalServer.Instance;
            server.OwnedCards["st1_1"] = 6;
            server.OwnedCards["st1_5"] = 30;
            if (unknownCard != null)
            {
                server.OwnedCards[unknownCard] = 6;
            }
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
            if (unknownCard != null)
            {
                Assert.Equal(6, server.OwnedCards[unknownCard]);
            }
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

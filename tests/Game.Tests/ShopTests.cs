using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LANNOLIX.UI.ServerData.Products;
using LANNOLIX.Localization;
using LANNOLIX.UI.Screens.ShopScreen;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class ShopTests : EngineTest
    {

        private MainMenuController hub;
        private readonly List<string> exceptions = new List<string>();

        // A returning player's hub (the news already read), the shop opened from the top bar's shop button with its first
        // page loaded; exceptions logged from then on are kept.
        private HUBShopScreenController OpenShop()
        {
            LocalServer.Instance.ReadNews.Add("news_1");
            hub = Hub();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text + stack); };
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == hub.shopScreenController).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.shopScreenController && !hub.navBusy && Products(hub.shopScreenController).Any(), 120));
            return hub.shopScreenController;
        }

        private static ShopProductController[] Products(Component holder) => holder.GetComponentsInChildren<ShopProductController>();

        private static UnityEngine.UI.Button Button(Component holder, string path) => holder.transform.Find(path).GetComponent<UnityEngine.UI.Button>();

        private static string Shown(Component holder, string path) => holder.transform.Find(path).GetComponent<TMPro.TMP_Text>().text;

        // Opens a product of the shop's current page by its button.
        private ShopProductOverlay OpenProduct(HUBShopScreenController shop, string itemSetId)
        {
            Click(Products(shop).Single(p => p.GetItemSetID() == itemSetId).GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.productOverlay, 60));
            return hub.overlays.productOverlay;
        }

        // The shop builds one tab and page for each page of the shipped manifest (bundles, currency, code redemption);
        // the bundles page shows the products of its popular, latest and leaving collections with their prices, and the
        // currency tab switches to the currency page with its coin offer; the crystal collection, which the page leaves out,
        // stays hidden.
        // Also when the server's code redemption page lists no collections at all (no "collections" key).
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ShopShowsThePagesAndProductsOfTheManifest(bool redemptionWithoutCollections)
        {
            if (redemptionWithoutCollections)
            {
                string folder = Path.Combine(DataFolder, "ServerConfig");
                Directory.CreateDirectory(folder);
                foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                var redemption = JObject.Parse(File.ReadAllText(Path.Combine(folder, "shop-page-redemption_0.0.json")));
                ((JObject)redemption["values"][0]["content"]).Remove("collections");
                File.WriteAllText(Path.Combine(folder, "shop-page-redemption_0.0.json"), redemption.ToString());
                LocalServer.Instance.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);
            }
            var shop = OpenShop();
            var tabs = shop.GetComponentsInChildren<PageDragTab>();
            Assert.Equal(new[] { "shop_bundles", "shop_currency", "shop_redeem_codes" }, tabs.Select(t => t.GetLocTextID()));
            Assert.Equal(new[] { ("Popular", "bundle_st1_double"), ("Latest", "st1_booster"), ("Leaving", "bundle_st1_triple") },
                Products(shop).Select(p => (p.GetComponentInParent<ShopProductCollection>().name, p.GetItemSetID())));
            Assert.All(Products(shop), p => Assert.NotEqual("MISSING", Shown(p, "Cost")));

            Click(tabs[1].toggle);
            Assert.True(Engine.RunUntil(() => shop.builder.GetPageDragManager().GetCurrentScreen()?.GetComponent<ShopPageCurrencyScreen>() is ShopPageCurrencyScreen page
                && Products(page).Length == 1, 120));
            var currency = shop.builder.GetPageDragManager().GetCurrentScreen().GetComponent<ShopPageCurrencyScreen>();
            Assert.Equal("coins_500", Products(currency).Single().GetItemSetID());
            Assert.False(currency.transform.Find("Scroll/Content/Crystals").gameObject.activeSelf);
            Assert.Empty(exceptions);
        }

        // From a manifest the server serves with a featured page first and an expansion page last: the featured page
        // shows the products of its featured and specials collections (its empty challenge pass collection stays hidden),
        // and the expansion tab switches to the expansion's page with its booster and the expansion in its selection list.
        [Fact]
        public void FeaturedAndExpansionPagesShowTheirProducts()
        {
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            JObject Key(string key, string content) => new JObject { ["keyName"] = key, ["content"] = JObject.Parse(content) };
            JObject Offered(params string[] ids) => new JObject { ["products"] = new JArray(ids.Select(id => new JObject { ["itemSetId"] = id, ["gridCellWidth"] = 1 })) };
            void Page(string name, string pageData, params (string key, string[] ids)[] collections) => File.WriteAllText(Path.Combine(folder, name + "_0.0.json"),
                new JObject { ["values"] = new JArray(collections.Select(c => new JObject { ["keyName"] = c.key, ["content"] = Offered(c.ids) }).Prepend(Key("pageData", pageData))) }.ToString());
            Page("shop-page-featured", "{ typeKey: 'featured', titleLocId: 'shop_featured', color: 'FFFFFFFF', collections: [ { keyName: 'pass' }, { keyName: 'featured' }, { keyName: 'specials' } ] }",
                ("pass", new string[0]), ("featured", new[] { "bundle_st1_double" }), ("specials", new[] { "coins_500" }));
            Page("shop-page-expansion", "{ typeKey: 'expansion', titleLocId: 'shop_expansions', color: 'FFFFFFFF', setId: 'st1', seriesId: 32, maxCards: 6, collections: [ { keyName: 'decks' }, { keyName: 'boosters' } ] }",
                ("decks", new string[0]), ("boosters", new[] { "st1_booster" }));
            var manifest = JObject.Parse(File.ReadAllText(Path.Combine(folder, "shop-pages-manifest_0.0.json")));
            var pages = (JArray)manifest["values"][0]["content"]["pageIds"];
            pages.Insert(0, new JObject { ["pageName"] = "shop-page-featured", ["pageVersion"] = "0.0" });
            pages.Add(new JObject { ["pageName"] = "shop-page-expansion", ["pageVersion"] = "0.0" });
            File.WriteAllText(Path.Combine(folder, "shop-pages-manifest_0.0.json"), manifest.ToString());
            LocalServer.Instance.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);

            var shop = OpenShop();
            var tabs = shop.GetComponentsInChildren<PageDragTab>();
            Assert.Equal(new[] { "shop_featured", "shop_bundles", "shop_currency", "shop_redeem_codes", "shop_expansions" }, tabs.Select(t => t.GetLocTextID()));
            Assert.Equal(new[] { ("Featured", "bundle_st1_double"), ("Specials", "coins_500") },
                Products(shop).Select(p => (p.GetComponentInParent<ShopProductCollection>().name, p.GetItemSetID())));

            Click(tabs[4].toggle);
            Assert.True(Engine.RunUntil(() => shop.builder.GetExpansionScreen() is ShopPageExpansionsScreen page && shop.builder.GetPageDragManager().GetCurrentScreen() == page.gameObject
                && Products(page).Length == 1, 120));
            var expansion = shop.builder.GetExpansionScreen();
            Assert.Equal(("Boosters", "st1_booster"), (Products(expansion).Single().GetComponentInParent<ShopProductCollection>().name, Products(expansion).Single().GetItemSetID()));
            Assert.Equal("st1", expansion.transform.Find("Menu/List/SV").GetComponentInChildren<ExpansionSelection>().expansionId);
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        // A product opened from the shop lists its items (two boosters in one slot); bought for its coin price, the
        // server takes the coins and holds the boosters, and the granting overlay shows what was bought until its collect-all
        // and summary are clicked, which bring the hub's top bar back. A product
        // priced in crystals the player lacks is refused by the server with nothing taken, and the shop overlay opens the
        // currency page saying what is missing, with its offers (the page is made once and reused on the next refusal).
        [Fact]
        public void ProductIsBoughtAndOneShortOfCrystalsOpensTheCurrencyPage()
        {
            var server = LocalServer.Instance;
            var shop = OpenShop();
            var overlay = OpenProduct(shop, "bundle_st1_double");
            var slot = overlay.productItemHolder.GetComponentsInChildren<ProductItemSummarySlot>().Single();
            Assert.Equal(("st1_booster", 2), (Field<ItemData>(slot, "currentItem").clientId, Field<int>(slot, "numberOfItems")));

            Click(Button(overlay, "Purchase"));
            var granting = hub.overlays.contentItemGrantingOverlay;
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == granting && granting.currentItem != null, 300));
            Assert.Equal(850, server.Currencies[CurrencyType.Soft]);
            // The granting opens the two boosters bought, on the server.
            Assert.IsType<ContentItemRewardController_Booster>(granting.currentItem);
            var granted = Field<List<GrantedItem>>(granting, "allGrantedItems");
            Assert.Equal(new[] { 6, 6 }, granted.Select(g => g.additionalItems.Count));
            Assert.False(server.OwnedOutfitItems.ContainsKey("st1_booster") || server.Boosters.ContainsKey("st1_booster"));
            // Collect all shows the summary, whose tap closes the granting and brings the top bar back.
            Click(granting.collectAllButton);
            Assert.True(Engine.RunUntil(() => granting.GetComponentInChildren<ContentItemResultsDisplay>(), 120));
            Click(granting.GetComponentInChildren<ContentItemResultsDisplay>().GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => !hub.overlays.currentOverlay && hub.topController.gameObject.activeInHierarchy, 120));

            for (int i = 0; i < 2; i++)
            {
                Click(Button(OpenProduct(shop, "bundle_st1_triple"), "Purchase"));
                Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.shopOverlay, 60));
                Assert.Equal("You need 30 more crystals.", hub.overlays.shopOverlay.GetComponentsInChildren<TMPro.TMP_Text>().Single(t => t.text.StartsWith("You")).text);
                var page = hub.overlays.shopOverlay.GetComponentsInChildren<ShopPageCurrencyScreen>().Single();
                Assert.Equal("shop_currency", page.data.titleLocID);
                // The page lists its offers.
                Assert.True(Engine.RunUntil(() => Products(page).Select(p => p.GetItemSetID()).SequenceEqual(new[] { "coins_500" }), 60));
                Assert.Equal((850L, 0L), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Hard]));
                CloseOverlays();
            }
            Assert.Empty(exceptions);
        }

        // The bundles page's "view all" lists every product of the page by release month, newest month first, one
        // month a row (those in view); a booster's item in its product overlay opens the booster's drop rates: one row for each of its six
        // cards, the first three folding their small chances into the extra message; its close button closes it (and the product overlay under it).
        [Fact]
        public void ViewAllListsBundlesByMonthAndABoosterShowsItsDropRates()
        {
            var shop = OpenShop();
            Click(Button(shop.GetComponentInChildren<ShopPageBundlesScreen>(), "Scroll/Content/ViewAll"));
            var bundles = hub.overlays.bundlesOverlay;
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == bundles && bundles.GetComponentInChildren<ProductCollectionCellRow>(), 60));
            Assert.Equal(3, bundles.GetNumberOfCells(bundles.scrollView));
            var rows = bundles.GetComponentsInChildren<ProductCollectionCellRow>().OrderBy(row => row.dataIndex).ToList();
            Assert.Equal(new[] { "bundle_st1_double", "bundle_st1_triple", "st1_booster" }.Take(rows.Count), rows.Select(row => Products(row).Single().GetItemSetID()));
            CloseOverlays();

            var slot = OpenProduct(shop, "st1_booster").productItemHolder.GetComponentsInChildren<ProductItemSummarySlot>().Single();
            Click(slot.GetComponent<UnityEngine.UI.Button>());
            var rates = hub.overlays.boosterDropRatesOverlay;
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == rates && rates.cardRowHolder.childCount == 6, 60));
            var cardRows = rates.cardRowHolder.GetComponentsInChildren<DropRateCardRowController>();
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2 }, cardRows.Select(r => r.dropRateHolder.childCount));
            Assert.Equal(new[] { true, true, true, false, false, false }, cardRows.Select(r => r.additionalRarityMessage.activeSelf));
            CloseOverlays();
            Assert.Equal(0, rates.cardRowHolder.childCount);
            Assert.Empty(exceptions);
        }

        // On the shop's code redemption page: typed codes (the field upper-cases them and drops other characters)
        // are checked with the server, which knows the codes of its table: the two shipped ones join the list, an unknown
        // one is refused with the server's reason and a malformed one before the server is asked. Collecting redeems the
        // list: each code's contents are granted once and shown in the granting overlay; the same code again is refused.
        [Fact]
        public void CodesAreRedeemedOnceAndUnknownOrMalformedOnesRefused()
        {
            var server = LocalServer.Instance;
            var shop = OpenShop();
            Click(shop.GetComponentsInChildren<PageDragTab>().Single(t => t.GetLocTextID() == "shop_redeem_codes").toggle);
            Assert.True(Engine.RunUntil(() => shop.builder.GetPageDragManager().GetCurrentScreen()?.GetComponent<ShopPageCodeCardScreen>(), 60));
            var page = shop.builder.GetPageDragManager().GetCurrentScreen().GetComponent<ShopPageCodeCardScreen>();
            var input = page.GetComponentInChildren<TMPro.TMP_InputField>();
            var list = page.GetComponentInChildren<ScannedCardListView>();
            string Submit(string typed)
            {
                input.text = "";
                Type(input, typed);
                Click(Button(page, "Submit"));
                Engine.RunFrames(30, 0.1f);
                return Shown(page, "Status");
            }

            Assert.Equal("coderedemption_status_scanned", Submit("welcome-coins-01"));
            Assert.Equal("coderedemption_status_scanned", Submit("starter cards-01"));
            Assert.Equal("code not recognised", Submit("NOPE-1234"));
            Assert.Equal("coderedemption_status_validate_invalid", Submit("a!"));
            Assert.Equal("A", input.text);
            Assert.Equal(new[] { "WELCOMECOINS01", "STARTERCARDS01" }, list.GetItemDataCopy().Select(d => d.decodedQRString));
            Assert.Equal("Starter Cards", Shown(list, "Row0/Reward"));

            Click(Button(page, "CollectAll"));
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.contentItemGrantingOverlay, 60));
            Assert.Equal(0, list.count);
            // 500 coins; 50 credits, and the three card copies dusted (1 credit each: the starter deck holds the cap of 4 already).
            Assert.Equal((1500L, 53L, 4), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Trader], server.OwnedCards["st1_1"]));
            CloseOverlays();

            Assert.Equal("code already redeemed", Submit("WELCOME-COINS-01"));
            Assert.Equal(1500L, server.Currencies[CurrencyType.Soft]);
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        // From a returning player's hub with a live challenge (four tiers; tiers 0 and 1's paid rewards, coins and
        // crystals on the free tiers 1-3, each reward set in the client's item sets and on the server): the top bar's challenge
        // button opens the screen; the get-pass button opens the pass overlay, whose pass page shows tier 0's paid reward;
        // buying the pass short of crystals is refused with what is missing and nothing charged. A click on tier 3's locked
        // reward unlocks tiers 1-3 at the tier price; tier 1's free reward is collected by its own click, the others by collect
        // all, and the crystals they grant buy the pass; then collect all takes the two paid rewards.
        [Fact]
        public void ChallengePassRefusedShortThenTiersUnlockedRewardsCollectedAndPassBought()
        {
            var server = LocalServer.Instance;
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            JObject Doc(string key, JObject content) => new JObject { ["values"] = new JArray(new JObject { ["keyName"] = key, ["content"] = content }) };
            JObject Tier(string free, string paid) => new JObject { ["freeTierRewardIds"] = new JArray(free), ["paidTierRewardIds"] = new JArray(paid) };
            var sets = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(folder, "item-set-database_0.0.json")))["values"][0]["content"];
            foreach (var (id, cost) in new[] { ("pass", 500), ("pass_plus", 900), ("tier_unlock", 100) })
                sets[id] = new JObject { ["itemSetId"] = id, ["costs"] = new JObject { ["hard"] = cost } };
            foreach (var (id, currency, amount) in new[] { ("tier0_paid", "soft", 100), ("tier1_coins", "soft", 40), ("tier1_paid", "soft", 1000), ("tier2_crystals", "hard", 500), ("tier3_coins", "soft", 60) })
            {
                sets[id] = new JObject { ["itemSetId"] = id, ["itemSet"] = new JArray(new JObject { ["itemType"] = "Currency", ["clientId"] = currency, ["serviceId"] = currency, ["amount"] = amount }) };
                server.ShopOfferings[id] = new RainierShopOffering { shopOfferingId = id, Entry = { currencies = { [currency == "soft" ? CurrencyType.Soft : CurrencyType.Hard] = amount } } };
            }
            File.WriteAllText(Path.Combine(folder, "item-set-database_0.0.json"), Doc("itemsets", sets).ToString());
            File.WriteAllText(Path.Combine(folder, "challenge-1_0.0.json"), Doc("data", new JObject { ["serverId"] = "challenge-1_0.0", ["expansionPassItemId"] = "pass",
                ["expansionPassPlusItemId"] = "pass_plus", ["tierUnlockItemId"] = "tier_unlock", ["maxFreeTierLevel"] = 3,
                ["expansionTiers"] = new JArray(Tier("-", "tier0_paid"), Tier("tier1_coins", "tier1_paid"), Tier("tier2_crystals", "-"), Tier("tier3_coins", "-")) }).ToString());
            server.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);
            server.ExpansionProfile.currentExpansionChallengeId = "challenge-1_0.0";
            server.ExpansionProfile.xpPerLevel = 100;
            foreach (var quest in new[] { "win", "play" })
                server.Quests.Add(new BaseQuestData { questEntryId = quest, questName = quest, questDescription = "quest_" + quest, questRewardItemSetId = "tier1_coins", questFrequency = LANNOLIXTypes.Models.Quest.QuestFrequency.CHALLENGE,
                    updateTime = DateTime.UtcNow.AddHours(5), questGoalConditions = { new QuestGoalCondition { goalAmount = 3 } } });
            server.ExpansionPassHardCost[false] = 500;
            server.TierPrice[CurrencyType.Hard] = 100;
            server.Currencies[CurrencyType.Hard] = 300;
            server.ReadNews.Add("news_1");
            long soft = server.Currencies[CurrencyType.Soft];
            hub = Hub();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text + stack); };
            var screen = hub.expansionChallengeScreen;
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == screen).navButton);
            // The challenge's welcome plays once (3 s), then the tiers show their rewards.
            var animations = hub.overlays.expansionAnimationsOverlay;
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == screen && screen.welcomeScreenDone && !hub.overlays.IsOpenOverlay(animations), 100, 0.1f));
            Assert.True(server.ExpansionProfile.welcomeSeen);

            var pass = hub.overlays.challengePassOverlay;
            Click(screen.header.passLocked.GetComponentInChildren<UnityEngine.UI.Button>());
            Engine.RunFrames(30);
            // Pass plus is offered only with 15 tiers or more still locked.
            Assert.Equal((true, false), (hub.overlays.IsCurrentOverlay(pass), pass.passPlusButton.interactable));
            Click(Button(pass, "mainScreenHolder/Pass"));
            Assert.True(pass.passScreenHolder.activeSelf);
            // Tier 0's paid reward graphics (no art: they stay loading, hidden) moved to the pass page.
            Assert.Single(pass.passItemGraphicsHolder.GetComponentsInChildren<ItemSetGraphicsLoader>(true));
            Click(Button(pass, "passScreenHolder/Buy"));
            Assert.True(Engine.RunUntil(() => hub.overlays.IsCurrentOverlay(hub.overlays.errorOverlay), 60));
            // Short of crystals (the English table has no text for these ids: they show as themselves).
            Assert.Equal(("shop_insufficient_funds", "buy_more_crystals\n"), (Field<LANNOLIX.Localization.LocText>(hub.overlays.errorOverlay, "errorLocText").resourceId,
                Field<LANNOLIX.Localization.LocText>(hub.overlays.errorOverlay, "userActionLocText").GetComponent<TMPro.TMP_Text>().text.Replace("\r", "")));
            Assert.Equal((300L, false), (server.Currencies[CurrencyType.Hard], server.ExpansionProfile.hasChallengePass));
            CloseOverlays();
            Engine.RunFrames(30);
            var rewards = hub.overlays.rewardsOverlay;
            ExpansionChallengeRewardController Reward(int rank) => screen.tiers.myScroller.GetComponentsInChildren<ExpansionChallengeTierView>().Single(t => t.rank == rank).freeProductReward;
            string Shown(string path) => rewards.transform.Find(path).GetComponent<TMPro.TMP_Text>().text;
            Click(Reward(3).RewardButton);
            Engine.RunFrames(10);
            Assert.Equal(("tier_locked", "unlock_tier"), (Shown("Generic/SingleTier/Message"), Shown("Generic/SingleTier/Button/Label")));
            Click(Button(rewards, "Generic/SingleTier/Button"));
            Engine.RunFrames(10);
            // Tiers 1-3, affordable (ids the English table lacks show as themselves).
            Assert.Equal(("tier_range", "x_tiers", "global_confirm_purchase"), (Shown("Generic/UnlockTier/Tiers"), Shown("Generic/UnlockTier/TierCount"), Shown("Generic/UnlockTier/Button/Label")));
            Click(Button(rewards, "Generic/UnlockTier/Button"));
            // The unlock plays (3 s), then tier 1's reward is the first to collect.
            Assert.True(Engine.RunUntil(() => screen.tiers.FirstCollectableFreeTier == 1 && !hub.overlays.IsOpenOverlay(animations), 100, 0.1f));
            Assert.Equal((3, 0L), (screen.serverData.highestUnlockedRank, server.Currencies[CurrencyType.Hard]));

            Click(Reward(1).RewardButton);
            Engine.RunFrames(10);
            Click(Button(rewards, "Generic/SingleTier/Button"));
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.contentItemGrantingOverlay, 120));
            Assert.Equal(soft + 40, server.Currencies[CurrencyType.Soft]);
            CloseOverlays();
            Engine.RunFrames(60);

            Click(screen.tiers.collectAllHolder.GetComponent<UnityEngine.UI.Button>());
            Engine.RunFrames(10);
            Click(Button(rewards, "Generic/DefaultButton"));
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.contentItemGrantingOverlay, 120));
            Assert.Equal((soft + 100, 500L), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Hard]));
            CloseOverlays();
            Engine.RunFrames(60);
            // Nothing left to collect without the pass.
            Assert.False(screen.tiers.collectAllHolder.activeSelf);

            Click(screen.header.passLocked.GetComponentInChildren<UnityEngine.UI.Button>());
            Engine.RunFrames(30);
            Click(Button(pass, "mainScreenHolder/Pass"));
            Click(Button(pass, "passScreenHolder/Buy"));
            Assert.True(Engine.RunUntil(() => screen.serverData.challengePassActive, 120));
            Assert.Equal((0L, true), (server.Currencies[CurrencyType.Hard], server.ExpansionProfile.hasChallengePass));
            // The pass's animation plays and closes; then tiers 0 and 1's paid rewards are collected together.
            Assert.True(Engine.RunUntil(() => !hub.overlays.IsOpenOverlay(animations) && screen.tiers.collectAllHolder.activeInHierarchy, 100, 0.1f));
            Click(screen.tiers.collectAllHolder.GetComponent<UnityEngine.UI.Button>());
            Engine.RunFrames(10);
            Click(Button(rewards, "Generic/DefaultButton"));
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.contentItemGrantingOverlay, 120));
            Assert.Equal(soft + 1200, server.Currencies[CurrencyType.Soft]);
            Assert.Empty(exceptions);
        }

        // At ShopPageUtils: an unpaid store purchase is refused,
        // nothing is granted, and the refusal is shown as the purchase error.
        [Fact]
        public void UnpaidStorePurchaseIsRefusedAndShownAsPurchaseError()
        {
            var server = LocalServer.Instance;
            server.ShopOfferings["gems_100"] = new RainierShopOffering
            {
                shopOfferingId = "gems_100",
                PriceEntry = { [CurrencyType.premium] = "0.99" },
                Entry = { currencies = { [CurrencyType.Hard] = 100 } }
            };

            var response = Commerce.PurchaseAsync(new Dictionary<string, int> { ["gems_100"] = 1 }, ActionGroupType.Shop, null).Result;
            ShopPageUtils.GetShopPageErrorText(response, out string locId, out string arg, out string action);

            Assert.Equal(0, server.Currencies[CurrencyType.Hard]);
            Assert.Equal("purchase_error", locId);
            Assert.Equal("", arg);
            Assert.Equal("", action);
        }

        [Fact]
        public void InsufficientFundsListsEachMissingCurrencyWithItsHint()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["currency_coins"] = "Coins", ["currency_value_separator"] = "{1} {0}", ["buy_more_coins"] = "Win more coins"
            });
            var response = new RainierPurchaseShopOfferingsResponse
            {
                purchaseStatus = "INSUFFICIENT_FUNDS",
                missingFunds = { [CurrencyType.COINS] = 250, [CurrencyType.IAP_CURRENCY] = 5 }
            };

            ShopPageUtils.GetShopPageErrorText(response, out string locId, out string arg, out string action);

            Assert.Equal("shop_insufficient_funds", locId);
            Assert.Equal("250 Coins\n$5\n", arg.Replace("\r", ""));
            Assert.Equal("Win more coins\n", action.Replace("\r", ""));
        }

        [Fact]
        public void OnlyOfferingsPricedInPremiumCurrencyGoThroughTheStore()
        {
            var server = LocalServer.Instance;
            server.ShopOfferings["gems"] = new RainierShopOffering { shopOfferingId = "gems", PriceEntry = { [CurrencyType.premium] = "0.99" } };
            server.ShopOfferings["pack"] = new RainierShopOffering { shopOfferingId = "pack", PriceEntry = { [CurrencyType.Soft] = "100" } };
            var commerce = new GameObject("Commerce").AddComponent<CommerceManager>();

            Assert.True(commerce.RequiresInAppPurchase("gems"));
            Assert.True(commerce.GetInAppPurchaseProductId("gems", out string product));
            Assert.Equal("gems", product);
            Assert.True(commerce.GetShopOfferingIdFromInAppPurchaseProductId(product, out string offering));
            Assert.Equal("gems", offering);

            Assert.False(commerce.RequiresInAppPurchase("pack"));
            Assert.False(commerce.GetInAppPurchaseProductId("pack", out product));
            Assert.Equal("", product);
            Assert.False(commerce.RequiresInAppPurchase("unknown"));
            Assert.False(commerce.GetInAppPurchaseProductId("unknown", out product));
        }

        [Fact]
        public void FeaturedPageJsonFillsCollectionsByPositionAndSkipsMissingOnes()
        {
            const string json = @"{
                pageData: { titleLocId: 'shop_featured', color: 'FF000080', collections: [
                    { keyName: 'pass', friendlyName: 'Pass', titleLocId: 'pass_title', descLocId: 'pass_desc' },
                    { keyName: 'featured', titleLocId: 'featured_title' },
                    { keyName: 'specials' } ] },
                pass: { products: [ { itemSetId: 'pass_1', gridCellWidth: 2 } ] },
                featured: { products: [ { itemSetId: 'bundle_1', gridCellWidth: 0 }, { } ] }
            }";

            var page = JsonConvert.DeserializeObject<ShopPageFeaturedData>(json, new ShopPageSerialization_Featured());

            Assert.Equal("shop_featured", page.titleLocID);
            Assert.Equal(new Color(1f, 0f, 0f, 128f / 255f), page.color);
            Assert.Equal(("Pass", "pass_title", "pass_desc"), (page.challengePass.friendlyName, page.challengePass.titleLocID, page.challengePass.descriptionLocID));
            Assert.Equal(("pass_1", 2), (page.challengePass.productDisplays[0].itemSet.itemSetId, page.challengePass.productDisplays[0].gridCellWidth));
            Assert.Equal(2, page.featuredCollection.productDisplays.Length);
            Assert.Equal(("bundle_1", 1), (page.featuredCollection.productDisplays[0].itemSet.itemSetId, page.featuredCollection.productDisplays[0].gridCellWidth));
            Assert.Null(page.featuredCollection.productDisplays[1].itemSet.itemSetId);
            Assert.Empty(page.specialsCollection.productDisplays);
        }

        private static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        // The scene's generic modal drawer (a ModalDrawer with its message and button option prefabs) and the overlay
        // manager's pending and error overlays; the currency shop, when it starts, creates one item per offer of its JSON file.
        private (CurrencyShop shop, CurrencyPurchaseItem gems, CurrencyPurchaseItem coins, OverlayManager overlays) CurrencyShopScene()
        {
            var canvas = Make<Canvas>("Canvas");
            var message = Make<SimpleMessageModalOption>("MessageOption");
            Set(message, "messageDisplay", Text("Message", message.transform));
            var button = Make<SimpleButtonModalOption>("ButtonOption");
            Set(button, "SettingButton", button.gameObject.AddComponent<UnityEngine.UI.Button>());
            Set(button, "SettingsName", Text("Label", button.transform));
            var builder = ModalDrawerScene(canvas, (ModalDrawerEntryType.StandardMessage, message), (ModalDrawerEntryType.BasicButton, button));
            new GameObject("Rainier").AddComponent<RainierManager>().genericModalDrawer = builder;

            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.pendingPopupOverlay = Make<PurchaseRequestOverlay>("Pending", canvas.transform);
            Set(overlays.pendingPopupOverlay, "text", Text("PendingText", overlays.pendingPopupOverlay.transform));
            Set(overlays.pendingPopupOverlay, "closeButton", Make<UnityEngine.UI.Button>("Close", overlays.pendingPopupOverlay.transform));
            new GameObject("NewRelic").AddComponent<LANNOLIX.NewRelic.NewRelicManager>();
            overlays.errorOverlay = Make<ErrorOverlay>("Error", canvas.transform);
            Set(overlays.errorOverlay, "errorLocText", Text("ErrorText", overlays.errorOverlay.transform));
            Engine.Step();

            var shop = Make<CurrencyShop>("CurrencyShop", canvas.transform);
            Set(shop, "currencyShopContentsFile", new TextAsset(@"{
                CoinPurchaseOptions: [ { currencyType: 1, currencyAmount: 500, purchaseName: 'coins_500', costType: 5, costAmount: 499 },
                                       { currencyType: 1, currencyAmount: 1200, purchaseName: 'coins_1200', costType: 5, costAmount: 999 } ],
                GemPurchaseOptions: [ { currencyType: 2, currencyAmount: 10, purchaseName: 'gems_10', costType: 1, costAmount: 1000 } ] }"));
            CurrencyPurchaseItem Prefab(string name)
            {
                var item = Make<CurrencyPurchaseItem>(name);
                Set(item, "rewardAmountText", Make<TMPro.TextMeshProUGUI>("Reward", item.transform));
                Set(item, "costAmountText", Make<TMPro.TextMeshProUGUI>("Cost", item.transform));
                return item;
            }
            var coinParent = Make<RectTransform>("Coins", shop.transform);
            var gemParent = Make<RectTransform>("Gems", shop.transform);
            Set(shop, "coinItemPrefab", Prefab("CoinItem"));
            Set(shop, "gemItemPrefab", Prefab("GemItem"));
            Set(shop, "coinItemParent", coinParent);
            Set(shop, "gemItemParent", gemParent);
            Engine.Step();
            var coins = coinParent.GetComponentsInChildren<CurrencyPurchaseItem>();
            Assert.Equal(new[] { 500, 1200 }, coins.Select(c => c.RewardAmount));
            return (shop, Assert.Single(gemParent.GetComponentsInChildren<CurrencyPurchaseItem>()), coins[0], overlays);
        }

        // Clicks the item, waits for the confirm drawer to open and presses its confirm (or cancel) button.
        private static void Buy(CurrencyPurchaseItem item, bool confirm = true)
        {
            var drawer = RainierManager.instance.genericModalDrawer.Drawer;
            item.AttemptPurchase();
            Assert.True(Engine.RunUntil(() => drawer.IsOpen, 600));
            var button = confirm ? Field<UnityEngine.UI.Button>(drawer.GetFirstDrawerOptionOfType<SimpleButtonModalOption>(), "SettingButton") : drawer.BottomButtons[0];
            Click(button);
            Engine.RunFrames(2);
        }

        // The shop lists one item per offer of its JSON file, each showing its reward and price; a confirmed offer paid in coins is bought
        // on the server behind the pending overlay, and a cash offer is refused as unpaid (granted only once paid).
        [Fact]
        public void CurrencyShopBuysConfirmedCoinOfferAndRefusesUnpaidCashOffer()
        {
            var server = LocalServer.Instance;
            server.Currencies[CurrencyType.Soft] = 1500;
            server.ShopOfferings[CurrencyType.Hard.ToString()] = new RainierShopOffering
                { PriceEntry = { [CurrencyType.Soft] = "100" }, Entry = { currencies = { [CurrencyType.Hard] = 1 } } };
            var (_, gems, coins, overlays) = CurrencyShopScene();
            int pendingShown = 0;
            overlays.pendingPopupOverlay.OnActivateListeners.Add(_ => pendingShown++);

            Assert.Equal(("x10", "1000"), (Field<TMPro.TextMeshProUGUI>(gems, "rewardAmountText").text, Field<TMPro.TextMeshProUGUI>(gems, "costAmountText").text));
            Assert.Equal(("x500", "$4.99"), (Field<TMPro.TextMeshProUGUI>(coins, "rewardAmountText").text, Field<TMPro.TextMeshProUGUI>(coins, "costAmountText").text));

            Buy(gems);
            Assert.Equal((500L, 10L), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Hard]));
            Assert.Equal(1, pendingShown);
            Assert.False(overlays.hasOverlayOpen);
            Assert.Equal(new object[] { "PurchaseStart", "PurchaseSuccess" },
                LANNOLIX.NewRelic.NewRelicManager.instance.api.Posted.Select(e => e.attributes["name"]).ToArray());

            server.ShopOfferings[CurrencyType.Soft.ToString()] = new RainierShopOffering
                { PriceEntry = { [CurrencyType.CASH] = "499" }, Entry = { currencies = { [CurrencyType.Soft] = 1 } } };
            Buy(coins);
            Assert.Equal(500L, server.Currencies[CurrencyType.Soft]);
            Assert.Equal(2, pendingShown);
            Assert.False(overlays.hasOverlayOpen);

            server.StorePurchasesPaid = true;
            Buy(coins);
            Assert.Equal(1000L, server.Currencies[CurrencyType.Soft]);
        }

        [Fact]
        public void CurrencyShopShowsTheErrorOverlayWhenShortAndSpendsNothingOnCancel()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["shop_insufficient_funds"] = "Missing: {0}" });
            var server = LocalServer.Instance;
            server.Currencies[CurrencyType.Soft] = 300;
            server.ShopOfferings[CurrencyType.Hard.ToString()] = new RainierShopOffering
                { PriceEntry = { [CurrencyType.Soft] = "100" }, Entry = { currencies = { [CurrencyType.Hard] = 1 } } };
            var (_, gems, _, overlays) = CurrencyShopScene();

            Buy(gems, false);
            Assert.False(RainierManager.instance.genericModalDrawer.Drawer.IsOpen);
            Assert.False(overlays.hasOverlayOpen);
            Assert.Equal(300L, server.Currencies[CurrencyType.Soft]);

            Buy(gems);
            Assert.True(overlays.IsCurrentOverlay(overlays.errorOverlay));
            Assert.StartsWith("Missing: ", overlays.errorOverlay.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Assert.Equal(300L, server.Currencies[CurrencyType.Soft]);
            Assert.Equal(0L, server.Currencies.GetValueOrDefault(CurrencyType.Hard));
        }
    }
}

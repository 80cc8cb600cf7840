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
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RainierClientSDK.source.ExpansionChallenge;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class ShopTests : EngineTest
    {

        // Managers as the start-up runs them, in dependency order, each through its own InitializeManager.
        private static void Start(params ManagerBase[] managers)
        {
            if (RainierClientSDK.ClientHandler.instance == null) new RainierClientSDK.ClientHandler();
            if (!GameManager.instance) new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            foreach (var manager in managers)
            {
                if (manager is ConfigManager) manager.gameObject.AddComponent<LocalConfigManager>();
                manager.StartCoroutine(manager.InitializeManager());
                Assert.True(Engine.RunUntil(() => manager.isInitialized, 3000), manager.GetType().Name);
            }
        }

        // Job 23: the shop reads the shipped page manifest and its bundles page, then ShopBuilder builds one page and one
        // tab for it, and the page hands its products to the bundles overlay.
        [Fact]
        public void ShopBuildsAPageAndTabForEachPageOfTheManifest()
        {
            Start(new GameObject("Config").AddComponent<ConfigManager>(), new GameObject("ItemSets").AddComponent<ItemSetDatabaseManager>(),
                new GameObject("ShopData").AddComponent<ShopDataManager>());
            var page = Assert.IsType<ShopPageBundlesData>(Assert.Single(ShopDataManager.liveShopPages));
            Assert.Equal("shop_bundles", page.titleLocID);

            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.bundlesOverlay = Make<BundlesOverlay>("Bundles");
            var canvas = Make<Canvas>("Canvas");
            var builder = Make<ShopBuilder>("Shop", canvas.transform);
            var drag = Make<PageDragManager>("Drag", canvas.transform);
            drag.dragDetection = Make<DragDetection>("DragDetection", canvas.transform);
            var tab = Make<UnityEngine.UI.Toggle>("Tab");
            var tabText = Make<TMPro.TextMeshProUGUI>("TabText", tab.transform);
            Set(tab.gameObject.AddComponent<PageDragTab>(), "locTextObj", tabText.gameObject.AddComponent<LocText>());
            Set(tab.GetComponent<PageDragTab>(), "textObj", tabText);
            var holder = Make<RectTransform>("Pages", canvas.transform);
            Set(builder, "drag", drag);
            Set(builder, "tabTemplate", tab.GetComponent<PageDragTab>());
            Set(builder, "tabHolder", Make<RectTransform>("Tabs", canvas.transform));
            Set(builder, "screenResizeReference", Make<RectTransform>("Letterbox", canvas.transform));
            Set(builder, "bundleSubScreenTemplate", Make<ShopPageBundlesScreen>("BundlesPage"));
            Set(builder, "subScreenHolder", holder);

            builder.Initialize();
            Engine.RunFrames(3);

            Assert.Equal(1, holder.childCount);
            Assert.Same(page, holder.GetChild(0).GetComponent<ShopPageBundlesScreen>().data);
            Assert.NotNull(builder.GetTabButton("shop_bundles"));
            Assert.Null(builder.GetTabButton("shop_featured"));
            Assert.Equal(1, overlays.bundlesOverlay.GetNumberOfCells(null));
        }

        // Job 28: the bundle list groups products by release month, newest month first, one scroller cell per month,
        // each as tall as its title and product rows.
        [Fact]
        public void BundleListGroupsProductsByMonthNewestFirst()
        {
            ProductDisplay Product(string id, string date) =>
                new ProductDisplay { itemSet = new ItemSetReference { itemSetId = id, useItemSetDate = false, customFromDate = date } };
            var overlay = Make<BundlesOverlay>("Bundles");
            overlay.itemsPerRow = 2;
            overlay.Init(new[] { Product("a", "2024-01-10"), Product("b", "2024-03-12"), Product("c", "2024-01-20"), Product("d", "2024-01-14"), Product("x", "soon"), null });

            Assert.Equal(2, overlay.GetNumberOfCells(null));
            Assert.Equal(600f, overlay.GetCellViewSize(null, 0));
            Assert.Equal(1000f, overlay.GetCellViewSize(null, 1));
        }

        // Job 25: a shop purchase the server answers as short of coins and crystals opens the currency page from the shipped
        // shop layout, saying what is missing; the page is created once and reused on later opens.
        [Fact]
        public void PurchaseShortOfFundsOpensTheCurrencyPageWithTheAmountsMissing()
        {
            var server = LocalServer.Instance;
            server.Currencies[CurrencyType.Soft] = 100;
            server.ShopOfferings["bundle"] = new RainierShopOffering
                { shopOfferingId = "bundle", PriceEntry = { [CurrencyType.Soft] = "150", [CurrencyType.Hard] = "3" } };
            Start(new GameObject("Config").AddComponent<ConfigManager>());
            new GameObject("Commerce").AddComponent<CommerceManager>();
            new GameObject("NewRelic").AddComponent<LANNOLIX.NewRelic.NewRelicManager>();
            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.pendingPopupOverlay = Make<PurchaseRequestOverlay>("Pending");
            Set(overlays.pendingPopupOverlay, "text", Text("PendingText", overlays.pendingPopupOverlay.transform));
            Set(overlays.pendingPopupOverlay, "closeButton", Make<UnityEngine.UI.Button>("Close", overlays.pendingPopupOverlay.transform));
            var template = Make<ShopPageCurrencyScreen>("CurrencyPage");
            template.gameObject.SetActive(false);
            foreach (var (field, name) in new[] { ("softCurrencyCollection", "Coins"), ("hardCurrencyCollection", "Crystals") })
            {
                var collection = Make<ShopProductCollection>(name, template.transform);
                Set(collection, "productHolder", Make<RectTransform>("Products", collection.transform));
                Set(template, field, collection);
            }
            template.gameObject.SetActive(true);
            overlays.shopOverlay = Make<ShopPageOverlay>("ShopOverlay");
            var text = Make<TMPro.TextMeshProUGUI>("Needed", overlays.shopOverlay.transform);
            var parent = Make<RectTransform>("Page", overlays.shopOverlay.transform);
            Set(overlays.shopOverlay, "shopPage", template);
            Set(overlays.shopOverlay, "pageParent", parent);
            Set(overlays.shopOverlay, "currencyNeededText", text);
            var product = Make<ShopProductOverlay>("Product");
            Set(product, "productDisplay", new ProductDisplay { itemSet = new ItemSetReference { itemSetId = "bundle" } });
            Engine.Step();

            product.OnClickPurchase();
            Engine.RunFrames(2);
            Assert.True(overlays.IsCurrentOverlay(overlays.shopOverlay));
            Assert.Equal("You need 50 more coins and 3 more crystals.", text.text);
            Assert.Equal("shop_currency", Assert.Single(parent.GetComponentsInChildren<ShopPageCurrencyScreen>()).data.titleLocID);
            Assert.Equal(100, server.Currencies[CurrencyType.Soft]);

            overlays.CloseAllOverlays();
            server.Currencies[CurrencyType.Hard] = 5;
            product.OnClickPurchase();
            Engine.RunFrames(2);
            Assert.True(overlays.IsCurrentOverlay(overlays.shopOverlay));
            Assert.Equal("You need 50 more coins.", text.text);
            Assert.Single(parent.GetComponentsInChildren<ShopPageCurrencyScreen>());
        }

        // Copies the shipped config documents and adds an expansion challenge whose passes are item sets.
        private void WriteChallengeConfig(long passCost, long plusCost, JArray tiers = null)
        {
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            JObject Doc(string key, JObject content) => new JObject { ["values"] = new JArray(new JObject { ["keyName"] = key, ["content"] = content }) };
            File.WriteAllText(Path.Combine(folder, "item-set-database_0.0.json"), Doc("itemsets", new JObject
            {
                ["pass"] = new JObject { ["itemSetId"] = "pass", ["costs"] = new JObject { ["hard"] = passCost } },
                ["pass_plus"] = new JObject { ["itemSetId"] = "pass_plus", ["costs"] = new JObject { ["hard"] = plusCost } }
            }).ToString());
            File.WriteAllText(Path.Combine(folder, "challenge-1_0.0.json"),
                Doc("data", new JObject { ["serverId"] = "challenge-1", ["expansionPassItemId"] = "pass", ["expansionPassPlusItemId"] = "pass_plus", ["expansionTiers"] = tiers ?? new JArray() }).ToString());
            LocalServer.Instance.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);
            LocalServer.Instance.ExpansionProfile.currentExpansionChallengeId = "challenge-1_0.0";
        }

        private static ExpansionChallengeManager StartChallenge()
        {
            var challenges = new GameObject("Challenges").AddComponent<ExpansionChallengeManager>();
            Start(new GameObject("Config").AddComponent<ConfigManager>(), new GameObject("ItemSets").AddComponent<ItemSetDatabaseManager>(), challenges);
            return challenges;
        }

        private static PurchaseProExpansionResult BuyPass(ExpansionChallengeManager challenges, bool withPlus)
        {
            var result = new ExpansionChallengeManager.PurchaseChallengePassResult();
            challenges.StartCoroutine(challenges.PurchaseChallengePass(result, withPlus, ActionGroupType.ACQUISITION));
            Engine.RunFrames(5);
            return result.data;
        }

        // Job 30: the pass is bought for its hard-currency price and the profile then holds it; the server refuses a pass
        // it has no price for.
        [Fact]
        public void ChallengePassIsBoughtWithHardCurrencyAndRefusedWithoutAPrice()
        {
            WriteChallengeConfig(500, 0);
            var server = LocalServer.Instance;
            server.Currencies[CurrencyType.Hard] = 800;
            server.ExpansionPassHardCost[false] = 500;
            var challenges = StartChallenge();
            Assert.Equal("pass", challenges.LoadedChallengeData.expansionPassItemId);

            Assert.Equal(PurchaseProExpansionResult.Status.ServerError, BuyPass(challenges, true).status);
            Assert.False(challenges.ProfileData.hasChallengePass);
            Assert.Equal(800, server.Currencies[CurrencyType.Hard]);

            int updates = 0;
            challenges.OnUpdateProfile += () => updates++;
            Assert.True(BuyPass(challenges, false).success);
            Assert.True(challenges.ProfileData.hasChallengePass);
            Assert.Equal(1, updates);
            Assert.Equal(300, server.Currencies[CurrencyType.Hard]);
        }

        // Job 30: tiers are bought at the tier price the server holds, in its currency, and unlocked (the profile follows);
        // a tier the player can't pay for is refused with nothing charged. Redeeming the unlocked tiers grants their free
        // rewards once (paid ones only with the pass); a tier not yet unlocked is refused.
        [Fact]
        public void TiersAreBoughtUnlockedAndTheirRewardsGrantedOnce()
        {
            JObject Tier(string free, string paid) => new JObject { ["freeTierRewardIds"] = new JArray(free), ["paidTierRewardIds"] = new JArray(paid) };
            WriteChallengeConfig(500, 0, new JArray(Tier("-", "-"), Tier("tier1_coins", "tier1_paid"), Tier("tier2_badge", "-"), Tier("tier3_coins", "-")));
            var server = LocalServer.Instance;
            server.ShopOfferings["tier1_coins"] = new RainierShopOffering { Entry = { currencies = { [CurrencyType.Soft] = 40 } } };
            server.ShopOfferings["tier1_paid"] = new RainierShopOffering { Entry = { currencies = { [CurrencyType.Soft] = 1000 } } };
            server.ShopOfferings["tier2_badge"] = new RainierShopOffering { Entry = { items = { ["tier_badge"] = 1 } } };
            server.TierPrice[CurrencyType.Hard] = 100;
            server.Currencies[CurrencyType.Hard] = 250;
            server.ExpansionProfile.xpPerLevel = 10;
            long soft = server.Currencies[CurrencyType.Soft];
            var challenges = StartChallenge();
            PurchaseTierResponse Buy(int tier)
            {
                var result = new ExpansionChallengeManager.PurchaseTierResult();
                challenges.StartCoroutine(challenges.PurchaseTier(tier, ActionGroupType.ACQUISITION, result));
                Engine.RunFrames(5);
                return result.data;
            }
            RedeemExpansionResult Redeem(int tier)
            {
                var result = new ExpansionChallengeManager.RedeemTierRewardResult();
                challenges.StartCoroutine(challenges.RedeemTierRewards(tier, TierRewardType.Free | TierRewardType.Paid, result));
                Engine.RunFrames(5);
                return result.data;
            }

            Assert.True(Buy(2).success);
            Assert.Equal((50L, 20, 2), (server.Currencies[CurrencyType.Hard], challenges.ProfileData.expansionChallengeTotalXP, challenges.ProfileData.currentLevel));
            Assert.False(Buy(3).success);
            Assert.Equal(50, server.Currencies[CurrencyType.Hard]);

            Assert.False(Redeem(3).success);
            var redeemed = Redeem(2);
            Assert.True(redeemed.success);
            Assert.Equal(new[] { (ItemData.ItemType.SoftCurrency, 40), (ItemData.ItemType.Item, 1) }, redeemed.redeemedItemData.Select(i => (i.itemType, i.amount)));
            Assert.Equal((soft + 40, 1), (server.Currencies[CurrencyType.Soft], server.OwnedOutfitItems["tier_badge"]));
            Assert.Empty(Redeem(2).redeemedItemData);
            Assert.Equal(soft + 40, server.Currencies[CurrencyType.Soft]);
            Assert.Equal(2, challenges.ProfileData.GetCurrentRewardsProgress().claimedFreeTier);
        }

        // The client's own funds check refuses the pass before the server is asked, and the challenge screen's purchase
        // shows the insufficient-funds text with the amount missing.
        [Fact]
        public void ChallengePassShortOfFundsIsRefusedBeforeTheServerIsAsked()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["shop_insufficient_funds"] = "Missing: {0}", ["currency_crystals"] = "Crystals", ["currency_value_separator"] = "{1} {0}",
                ["buy_more_crystals"] = "Buy crystals"
            });
            WriteChallengeConfig(500, 0);
            LocalServer.Instance.Currencies[CurrencyType.Hard] = 200;
            LocalServer.Instance.ExpansionPassHardCost[false] = 0;
            StartChallenge();
            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.pendingPopupOverlay = Make<PurchaseRequestOverlay>("Pending");
            Set(overlays.pendingPopupOverlay, "text", Text("PendingText", overlays.pendingPopupOverlay.transform));
            Set(overlays.pendingPopupOverlay, "closeButton", Make<UnityEngine.UI.Button>("Close", overlays.pendingPopupOverlay.transform));
            overlays.errorOverlay = Make<ErrorOverlay>("Error");
            Set(overlays.errorOverlay, "errorLocText", Text("ErrorText", overlays.errorOverlay.transform));
            var serverData = new GameObject("ServerData").AddComponent<ExpansionChallengeServerData>();
            Engine.Step();

            serverData.StartCoroutine(serverData.PurchaseChallengePass(false, ActionGroupType.ACQUISITION));
            Assert.True(Engine.RunUntil(() => overlays.IsCurrentOverlay(overlays.errorOverlay), 20));
            Assert.Equal("Missing: 300 Crystals", overlays.errorOverlay.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Trim());
            Assert.False(ExpansionChallengeManager.instance.ProfileData.hasChallengePass);
            Assert.Equal(200, LocalServer.Instance.Currencies[CurrencyType.Hard]);
        }

        // Job 24, from the shop's product overlay: a product whose item set holds a deck recipe opens with a deck slot (the
        // recipe's card count), its coin (default cosmetics left out) and the set's other items; a recipe the server has no
        // definition of gets no slot.
        [Fact]
        public void ProductOverlayWithADeckOpensWithTheDeckSlot()
        {
            var server = LocalServer.Instance;
            server.DeckDefinitions["deck_fire"] = new DeckRecipe { id = "deck_fire", featuredCardId = "st1_1", coinId = "coin_fire", sleeveId = "CS_default", deckBoxId = "DB_default", cards = new Dictionary<string, int> { ["st1_1"] = 4, ["st1_5"] = 16 } };
            Start(new GameObject("Commerce").AddComponent<CommerceManager>());
            var itemSets = new GameObject("ItemSets").AddComponent<ItemSetDatabaseManager>();
            ItemData Item(ItemData.ItemType type, string id, int amount = 1) => new ItemData { itemType = type, clientId = id, serviceId = id, amount = amount };
            Set(itemSets, "_itemSets", new Dictionary<string, ItemSet>
            {
                ["fire_bundle"] = new ItemSet { itemSetId = "fire_bundle", itemSet = new List<ItemData> { Item(ItemData.ItemType.Recipe, "deck_fire"), Item(ItemData.ItemType.Booster, "st1_booster", 2) } },
                ["odd_bundle"] = new ItemSet { itemSetId = "odd_bundle", itemSet = new List<ItemData> { Item(ItemData.ItemType.Recipe, "deck_unknown") } }
            });
            HubOverlays();
            ProductItemSummarySlot Slot(string name)
            {
                var slot = Make<ProductItemSummarySlot>(name);
                slot.graphicsLoader = slot.gameObject.AddComponent<ItemGraphicsLoader>();
                slot.countText = Text("Count", slot.transform);
                slot.boosterOddsImage = Make<UnityEngine.UI.Image>("Odds", slot.transform);
                slot.gameObject.SetActive(false);
                return slot;
            }
            var overlay = Make<ShopProductOverlay>("Product");
            overlay.productItemTemplate = Slot("ItemSlot");
            overlay.deckItemTemplate = Slot("DeckSlot");
            overlay.productItemHolder = Make<RectTransform>("Items", overlay.transform);
            overlay.productHeader = Make<ShopProductController>("Header", overlay.transform);
            overlay.productHeader.productGraphicsMode = ShopProductController.ProductGraphicsMode.FirstIcon;
            ProductDisplay Product(string id) => new ProductDisplay { itemSet = new ItemSetReference { itemSetId = id } };

            overlay.Activate(Product("fire_bundle"));
            Engine.Step();
            var slots = overlay.productItemHolder.GetComponentsInChildren<ProductItemSummarySlot>(true);
            Assert.Equal(3, slots.Length);
            Assert.Equal((ItemData.ItemType.VanguardCard, "st1_1", 20), (Field<ItemData>(slots[0], "currentItem").itemType, Field<ItemData>(slots[0], "currentItem").clientId, Field<ItemData>(slots[0], "currentItem").amount));
            Assert.Equal(new[] { ("coin_fire", 0), ("st1_booster", 2) }, slots.Skip(1).Select(s => (Field<ItemData>(s, "currentItem").clientId, Field<ItemData>(s, "currentItem").amount)));

            overlay.Deactivate();
            overlay.Activate(Product("odd_bundle"));
            Engine.Step();
            Assert.Empty(overlay.productItemHolder.GetComponentsInChildren<ProductItemSummarySlot>(true));
        }

        // Job 24, at ShopPageUtils: an unpaid store purchase is refused,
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

        // Job 27, from the code-card screen: typed codes are checked with the server, which knows the codes of its table
        // (the shipped ones and one the test adds); valid ones join the list with their names, an unknown one is refused with
        // the server's reason. Collecting redeems the list: each code's contents are granted once and shown in the granting
        // overlay; the same code typed again is refused as already redeemed.
        [Fact]
        public void CodeCardsAreVerifiedRedeemedOnceAndUnknownOnesRefused()
        {
            var server = LocalServer.Instance;
            server.AddCodeCard(new CodeCard { code = "TEST-BADGE-9", name = "Badge", items = { ["code_badge"] = 1 }, currencies = { [CurrencyType.Hard] = 30 } });
            long soft = server.Currencies[CurrencyType.Soft];
            int sparkfox = server.OwnedCards["st1_1"];
            var (overlays, _, _) = HubOverlays();
            RainierManager.instance.popupBlocker = Make<ClickBlocker>("Blocker");
            Set(RainierManager.instance.popupBlocker, "_backgroundImage", new GameObject("Background"));
            var screen = Make<ShopPageCodeCardScreen>("CodeCards");
            Set(screen, "_emptyListMessage", new GameObject("Empty"));
            var input = Make<TMPro.TMP_InputField>("Input", screen.transform);
            var status = Text("Status", screen.transform);
            var list = Make<ScannedCardListView>("List", screen.transform);
            var rows = new List<ScannedCardListViewItem>();
            for (int i = 0; i < 3; i++)
            {
                var row = Make<ScannedCardListViewItem>("Row" + i, list.transform);
                foreach (var field in new[] { "_rewardHeaderTextView", "_rewardCountTextView", "_scannedItemCountTextView", "_rewardHeaderSourceTextView", "_cardCodeTextView" })
                    Set(row, field, Text(field, row.transform));
                rows.Add(row);
            }
            Set(list, "_scannedCardListViewItems", rows);
            Set(screen, "_scanResultInputField", input);
            Set(screen, "_codeStatusMessage", status);
            Set(screen, "_scannedCardListView", list);
            string Submit(string code)
            {
                input.text = code;
                screen.OnClickSubmitButton();
                Engine.RunFrames(15, 0.1f);
                return status.GetComponent<TMPro.TMP_Text>().text;
            }

            Assert.Equal("coderedemption_status_scanned", Submit("welcome-coins-01"));
            Assert.Equal("coderedemption_status_scanned", Submit("TEST-BADGE-9"));
            Assert.Equal("code not recognised", Submit("NOPE-1234"));
            Assert.Equal(new[] { "WELCOMECOINS01", "TESTBADGE9" }, list.GetItemDataCopy().Select(d => d.decodedQRString));
            Assert.Equal("Welcome Coins", list.GetItemDataCopy()[0].couponStatusData.localizedName);

            screen.OnClickCollectAllButton();
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == overlays.contentItemGrantingOverlay, 60));
            Assert.Equal(0, list.count);
            Assert.Equal((soft + 500, 30L, sparkfox), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Hard], server.OwnedCards["st1_1"]));
            Assert.Equal(1, server.OwnedOutfitItems["code_badge"]);

            Assert.Equal("code already redeemed", Submit("WELCOME-COINS-01"));
            Assert.Equal(soft + 500, server.Currencies[CurrencyType.Soft]);
        }

        // Job 27, at CardCodeValidator: typed characters are filtered
        // as the code field does, then the code is validated before it is redeemed.
        [Fact]
        public void TypedCodeIsFilteredThenValidated()
        {
            string text = "";
            foreach (char c in "ab1-c d2!x")
            {
                char kept = CardCodeValidator.OnCodeInputFieldValidate(text, text.Length, c);
                if (kept != '\0') text += kept;
            }

            Assert.Equal("AB1-CD2X", text);
            Assert.True(new CardCodeValidator().Validate(text, out var result, out string pretty));
            Assert.Equal(CardCodeValidator.ValidationResult.Valid, result);
            Assert.Equal(text, pretty);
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
            button.onClick.Invoke();
            Engine.RunFrames(2);
        }

        // Job 26: the shop lists one item per offer of its JSON file, each showing its reward and price; a confirmed offer paid in coins is bought
        // on the server behind the pending overlay, and a cash offer is refused as unpaid (granted only once paid).
        [Fact]
        public void CurrencyShopBuysConfirmedCoinOfferAndRefusesUnpaidCashOffer()
        {
            var server = LocalServer.Instance;
            server.Currencies[CurrencyType.Soft] = 1500;
            server.ShopOfferings[((CurrencyType)2).ToString()] = new RainierShopOffering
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

            server.ShopOfferings[((CurrencyType)1).ToString()] = new RainierShopOffering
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
            server.ShopOfferings[((CurrencyType)2).ToString()] = new RainierShopOffering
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

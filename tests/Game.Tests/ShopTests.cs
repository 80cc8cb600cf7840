using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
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

namespace Game.Tests
{
    public class ShopTests : EngineTest
    {
        private static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null) { info.SetValue(target, value); return; }
            }
            throw new MissingFieldException(field);
        }

        // Managers as the start-up runs them, in dependency order, each through its own InitializeManager.
        private static void Start(params ManagerBase[] managers)
        {
            if (RainierClientSDK.ClientHandler.instance == null) new RainierClientSDK.ClientHandler();
            if (!GameManager.instance) new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            foreach (var manager in managers)
            {
                if (manager is ConfigManager) manager.gameObject.AddComponent<LocalConfigManager>();
                manager.StartCoroutine(manager.InitializeManager());
                Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return manager.isInitialized; }, 3000), manager.GetType().Name);
            }
        }

        private static T Make<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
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

        // Job 25: the not-enough-currency overlay says what is missing and opens the currency page from the cached shop
        // layout, creating it once and reusing it on later opens.
        [Fact]
        public void NotEnoughCurrencyOverlaySaysWhatIsMissingAndShowsTheCurrencyPage()
        {
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "shoplayoutPages_0.0.json"), @"{ values: [ { keyName: 'Currency', content: {
                titleLocID: 'shop_currency', SoftCurrencyItems: { titleLocID: 'shop_coins' }, HardCurrencyItems: { titleLocID: 'shop_crystals' } } } ] }");
            LocalServer.Instance.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);
            Start(new GameObject("Config").AddComponent<ConfigManager>());
            var template = Make<ShopPageCurrencyScreen>("CurrencyPage");
            Set(template, "softCurrencyCollection", Make<ShopProductCollection>("Coins", template.transform));
            Set(template, "hardCurrencyCollection", Make<ShopProductCollection>("Crystals", template.transform));
            var overlay = Make<ShopPageOverlay>("ShopOverlay");
            var text = Make<TMPro.TextMeshProUGUI>("Needed", overlay.transform);
            var parent = Make<RectTransform>("Page", overlay.transform);
            Set(overlay, "shopPage", template);
            Set(overlay, "pageParent", parent);
            Set(overlay, "currencyNeededText", text);

            overlay.Open(50, 3);
            Assert.Equal("You need 50 more coins and 3 more crystals.", text.text);
            Assert.Equal("shop_currency", Assert.Single(parent.GetComponentsInChildren<ShopPageCurrencyScreen>()).data.titleLocID);
            overlay.Open(0, 7);
            Assert.Equal("You need 7 more crystals.", text.text);
            overlay.Open();
            Assert.Equal("", text.text);
            Assert.Single(parent.GetComponentsInChildren<ShopPageCurrencyScreen>());
        }

        // Copies the shipped config documents and adds an expansion challenge whose passes are item sets.
        private void WriteChallengeConfig(long passCost, long plusCost)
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
                Doc("data", new JObject { ["serverId"] = "challenge-1", ["expansionPassItemId"] = "pass", ["expansionPassPlusItemId"] = "pass_plus" }).ToString());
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

        [Fact]
        public void ChallengePassShortOfFundsIsRefusedBeforeTheServerIsAsked()
        {
            WriteChallengeConfig(500, 0);
            LocalServer.Instance.Currencies[CurrencyType.Hard] = 200;
            LocalServer.Instance.ExpansionPassHardCost[false] = 0;
            var result = BuyPass(StartChallenge(), false);

            Assert.Equal(PurchaseProExpansionResult.Status.MissingFunds, result.status);
            Assert.Equal(300, result.missingFunds[CurrencyType.HardCurrency]);
            Assert.Equal(200, LocalServer.Instance.Currencies[CurrencyType.Hard]);
        }

        // Job 24, at ShopPageUtils (ShopProductOverlay is not in the build): an unpaid store purchase is refused,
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

        // Job 27, at CardCodeValidator (ShopPageCodeCardScreen is not in the build): typed characters are filtered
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
            Assert.Null(page.specialsCollection);
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using EnhancedUI.EnhancedScroller;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Localization;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.source.DataTypes;
using SharedSDKUtils;
using LANNOLIX.UI.Screens.ShopScreen;
using StandInServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class DeckCosmeticsTests : EngineTest
    {

        // Three deck boxes in the config's compendium and item sets; the managers, overlays and hub navigation of the scene.
        private void StartServices()
        {
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            void Doc(string id, string key, JObject content) => File.WriteAllText(Path.Combine(folder, id + ".json"),
                new JObject { ["id"] = id, ["values"] = new JArray(new JObject { ["keyName"] = key, ["content"] = content }) }.ToString());
            var compendium = new JObject();
            var sets = new JObject();
            foreach (var id in new[] { "db_cash", "db_gold", "db_red" })
            {
                compendium[id] = id;
                sets[id] = new JObject { ["itemSetId"] = id, ["itemSet"] = new JArray(new JObject { ["itemType"] = "DECK_CUSTOMIZATION_BOX", ["clientId"] = id }) };
            }
            Doc("deck-customization-compendium_0.0", "compendium", compendium);
            Doc("item-set-database-deck-customization_0.0", "itemsets", sets);
            LocalServer.Instance.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);

            if (RainierClientSDK.ClientHandler.instance == null) new RainierClientSDK.ClientHandler();
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            foreach (ManagerBase manager in new ManagerBase[] { new GameObject("Config").AddComponent<ConfigManager>(), new GameObject("ItemSets").AddComponent<ItemSetDatabaseManager>() })
            {
                if (manager is ConfigManager) manager.gameObject.AddComponent<LocalConfigManager>();
                manager.StartCoroutine(manager.InitializeManager());
                Assert.True(Engine.RunUntil(() => manager.isInitialized, 3000), manager.GetType().Name);
            }
            new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            new GameObject("Resources").AddComponent<ResourceManager>();
            new GameObject("Inventory").AddComponent<PlayerInventoryManager>();
            new GameObject("NewRelic").AddComponent<LANNOLIX.NewRelic.NewRelicManager>();
            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.pendingPopupOverlay = Make<PurchaseRequestOverlay>("Pending", null);
            Set(overlays.pendingPopupOverlay, "text", Text("PendingText", overlays.pendingPopupOverlay.transform));
            Set(overlays.pendingPopupOverlay, "closeButton", Make<Button>("Close", overlays.pendingPopupOverlay.transform));
            overlays.errorOverlay = Make<ErrorOverlay>("Error", null);
            Set(overlays.errorOverlay, "errorLocText", Text("ErrorText", overlays.errorOverlay.transform));
        }

        // The portrait customization screen as the scene holds it: item grid, preview rig, loaders, headers and purchase drawer.
        private static (HUBDeckCustomizationController, CanvasGroup drawer, LocText cost) CustomizationScreen()
        {
            var menu = new GameObject("MainMenu").AddComponent<MainMenuController>();
            menu.enabled = false;
            menu.navigation = Make<MainMenuNavigation_P>("Navigation", null);
            Set(menu.navigation, "screenHolderA", Make<MainMenuNavigationScreenHolder>("HolderA", null));
            Set(menu.navigation, "screenHolderB", Make<MainMenuNavigationScreenHolder>("HolderB", null));
            var references = new GameObject("References").AddComponent<_Rainier.Scripts.Utils.ReferenceProvider.ComponentReferenceProvider>();
            references.RegisterReference(menu);

            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var row = Make<CustomizationRowView>("Row", prefabs);
            var grid = row.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(200, 200);
            Set(row, "gridLayoutGroup", grid);

            var go = new GameObject("Customization", typeof(RectTransform));
            go.SetActive(false);
            var screen = go.AddComponent<HUBDeckCustomizationController>();
            var root = go.transform;
            var scroller = Make<EnhancedScroller>("Scroller", root);
            ((RectTransform)scroller.gameObject.AddComponent<ScrollRect>().transform).sizeDelta = new Vector2(600, 400);
            var anim = Make<DeckCustomizationObjectAnimation>("Rig", root);
            Set(anim, "customizationMngr", screen);
            anim.categoryObjTransforms = new[] { Make<RectTransform>("Box", root), Make<RectTransform>("Sleeve", root), Make<RectTransform>("Coin", root) };
            foreach (var field in new[] { "groupedTransDeck", "groupedTransSleeve", "groupedTransCoin", "focusedTransDeck", "focusedTransSleeve", "focusedTransCoin", "renderTextureObj", "itemsMenu" })
                Set(anim, field, Make<RectTransform>(field, root));
            Set(anim, "categoryObjAnim", anim.gameObject.AddComponent<Animator>());
            Set(anim, "modelButtons", new Image[0]);
            var loaders = new AssetBundleGraphicLoader[3];
            for (int i = 0; i < 3; i++)
            {
                var loader = Make<ImageAssetBundleLoader>("Loader" + i, root);
                loader.image = loader.gameObject.AddComponent<Image>();
                loaders[i] = loader;
            }
            var toggle = Make<CustomizationOverviewToggle>("OverviewToggle", root);
            foreach (var field in new[] { "buttonActiveSetter", "overviewIconGroup", "categoryIconGroup" }) Set(toggle, field, Make<AnimatedSetActive>(field, root));
            var drawer = Make<CanvasGroup>("PurchaseDrawer", root);
            var cost = Make<CostDisplay>("Cost", root);
            Set(cost, "costAmountDisplay", Text("CostText", cost.transform));
            foreach (var (field, value) in new (string, object)[]
            {
                ("myScroller", scroller), ("rowPrefab", row), ("objectAnimations", anim), ("customizationLoaders", loaders),
                ("categoryTitle", Text("Title", root)), ("selectedItemNameDisplay", Text("ItemName", root)), ("deckNameHeader", Text("DeckName", root)),
                ("sortOrderTypeDisplay", Text("Sort", root)), ("backButton", Make<Button>("Back", root)), ("overviewToggleButton", toggle),
                ("overviewHeaderEnabler", Make<AnimatedSetActive>("OverviewHeader", root)), ("categorySpecificHeaderEnabler", Make<AnimatedSetActive>("CategoryHeader", root)),
                ("gridCloseButton", Make<AnimatedSetActive>("GridClose", root)), ("categorySelectionIcons", Make<DeckCustomizationTrio>("Trio", root)),
                ("purchaseConfirmDrawer", drawer.transform), ("purchaseCostDisplay", cost), ("referenceProvider", references)
            }) Set(screen, field, value);
            screen.categoryTitles = new[] { "deck_box", "deck_sleeve", "deck_coin" };
            go.SetActive(true);
            return (screen, drawer, Assert.IsType<LocText>(cost.GetComponentInChildren<LocText>()));
        }

        // Job 35: opening the box category selects the equipped box; picking an unowned one shows its soft-currency price in
        // the purchase drawer (declining goes back to the equipped box); buying it on the server puts it on the deck, and a
        // store-priced box is refused as unpaid with the error overlay and nothing spent.
        [Fact]
        public void UnownedDeckBoxShowsItsPriceAndIsBoughtWithCoinsButRefusedUnpaid()
        {
            var server = LocalServer.Instance;
            server.DeckCustomizations["db_red"] = 1;
            server.ShopOfferings["db_gold"] = new RainierShopOffering { shopOfferingId = "db_gold", PriceEntry = { [CurrencyType.Soft] = "300" }, Entry = { items = { ["db_gold"] = 1 } } };
            server.ShopOfferings["db_cash"] = new RainierShopOffering { shopOfferingId = "db_cash", PriceEntry = { [CurrencyType.Iap] = "199" }, Entry = { items = { ["db_cash"] = 1 } } };
            StartServices();
            LocalizationManager.Instance.SetLocalizationTable(new System.Collections.Generic.Dictionary<string, string> { ["global_hc_num"] = "{0} coins" });
            var (screen, drawer, cost) = CustomizationScreen();
            screen.Initialize();
            Engine.RunFrames(5);
            var deck = new DeckInfo { id = "d1", deckName = "Fire", deckBox = "db_red", sleeve = "", coin = "" };
            screen.SetupForDeck(deck);
            screen.SelectCategory(0);
            Assert.Equal(2, screen.SelectedItem);

            screen.SelectItemByID(1);
            Engine.RunFrames(30);
            Assert.Equal(1f, drawer.alpha);
            Assert.Equal("300 coins", cost.GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("db_red", deck.deckBox);
            screen.DeclinePurchase();
            Engine.RunFrames(30);
            Assert.Equal((2, 0f), (screen.SelectedItem, drawer.alpha));

            screen.SelectItemByID(1);
            screen.AttemptPurchase();
            Engine.RunFrames(90);
            Assert.Equal(700L, server.Currencies[CurrencyType.Soft]);
            Assert.Equal("db_gold", deck.deckBox);

            screen.SelectItemByID(0);
            screen.AttemptPurchase();
            Engine.RunFrames(30);
            Assert.True(OverlayManager.instance.IsCurrentOverlay(OverlayManager.instance.errorOverlay));
            Assert.Equal(700L, server.Currencies[CurrencyType.Soft]);
            Assert.Equal("db_gold", deck.deckBox);
        }
    }
}

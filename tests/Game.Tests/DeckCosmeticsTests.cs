using System.Collections.Generic;
using System.Linq;
using SharedLogicUtils.source.DataTypes;
using SharedSDKUtils;
using StandInServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class DeckCosmeticsTests : EngineTest
    {
        // From the hub of a returning player whose starter deck comes in the red box, with the three shipped deck boxes
        // on the server (red owned, gold for 300 coins, blue for 200 crystals the player lacks): the decks screen's options
        // button opens the deck options, whose customize button opens the customization screen on the box category, the red
        // box selected; a click on the gold box shows the purchase button, which asks to confirm; bought, the coins are taken
        // and the box is selected for the deck. The blue box is refused short of crystals with nothing charged; back on the
        // decks screen the deck is saved in the gold box.
        [Fact]
        public void DeckBoxIsBoughtAndAppliedAndOneShortOfCrystalsIsRefused()
        {
            var server = LocalServer.Instance;
            server.ReadNews.Add("news_1");
            var deck = server.Decks.Values.Single();
            server.ShopOfferings["db_gold_001"] = new RainierShopOffering { shopOfferingId = "db_gold_001", PriceEntry = { [CurrencyType.Soft] = "300" }, Entry = { items = { ["db_gold_001"] = 1 } } };
            server.ShopOfferings["db_blue_001"] = new RainierShopOffering { shopOfferingId = "db_blue_001", PriceEntry = { [CurrencyType.Hard] = "200" }, Entry = { items = { ["db_blue_001"] = 1 } } };
            long soft = server.Currencies[CurrencyType.Soft];
            var hub = Hub();
            var exceptions = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text + stack); };
            var decks = hub.deckSelectController;
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == decks).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));
            Click(decks.GetDeckList().ActiveDeckEntries.Single(e => e.storedDeck.id == deck.id).GetComponent<Button>());
            Click(decks.transform.Find("OptionsButton").GetComponent<Button>());
            var options = decks.GetComponentInChildren<LandscapeDeckOptions>();
            Click(options.transform.Find("Customize").GetComponent<Button>());
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen is HUBDeckCustomizationController && !hub.navBusy, 60));
            var customizer = (HUBDeckCustomizationController)hub.navigation.currentScreen;
            Engine.RunFrames(30);
            var items = customizer.GetComponentsInChildren<CustomizationItem>().Where(i => i.CanvasGroup.interactable).ToList();
            // Blue, gold (unowned, with their prices' currencies: crystals, coins), then the red box the deck holds, selected.
            Assert.Equal(new[] { (false, "global_hc_num"), (false, "global_sc_num"), (true, "") }, items.Select(i => (i.isOwned, i.costTxt.GetComponent<TMPro.TMP_Text>().text)));
            Assert.Equal((0, 2), (customizer.SelectedCategory, customizer.SelectedItem));
            var popup = RainierManager.instance.genericModalPopup;
            Button Buy() => customizer.GetComponentsInChildren<PurchaseButton>().Single().GetComponentInChildren<Button>();
            Click(items[1].mBtn);
            Click(Buy());
            Engine.RunFrames(10);
            Click(popup.GetComponentsInChildren<Button>().Single(b => b.name == "Confirm"));
            // The success shows for a second (real time) before it closes.
            bool Bought() { System.Threading.Thread.Sleep(2); return server.DeckCustomizations.ContainsKey("db_gold_001") && !hub.overlays.currentOverlay; }
            Assert.True(Engine.RunUntil(Bought, 2000));
            Assert.Equal((soft - 300, 1), (server.Currencies[CurrencyType.Soft], customizer.SelectedItem));
            Assert.True(items[1].isOwned);

            Click(items[0].mBtn);
            Click(Buy());
            Engine.RunFrames(10);
            Click(popup.GetComponentsInChildren<Button>().Single(b => b.name == "Confirm"));
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.errorOverlay, 300));
            Assert.Equal(("shop_insufficient_funds", 0L, soft - 300), (hub.overlays.errorOverlay.GetComponentInChildren<TMPro.TMP_Text>().text, server.Currencies[CurrencyType.Hard], server.Currencies[CurrencyType.Soft]));
            Assert.False(server.DeckCustomizations.ContainsKey("db_blue_001") || server.OwnedOutfitItems.ContainsKey("db_blue_001"));
            CloseOverlays();

            // Back on the decks screen, the deck is saved in the gold box.
            Click(hub.globalObjects.navBar.backBtnHolder.GetComponentInChildren<Button>());
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));
            Assert.True(Engine.RunUntil(() => server.Decks[deck.id].deckBox == "db_gold_001", 60));
            Assert.Empty(exceptions);
        }
    }
}

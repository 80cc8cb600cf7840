using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using LANNOLIX.UI.Screens.ShopScreen;
using Newtonsoft.Json.Linq;
using RainierClientSDK.Inventory;
using SharedSDKUtils;
using StandInServer;
using TMPro;
using UnityEngine;
using Xunit;
using Import = DeckImportData.ImportedDeckInfo.DeckImportState;
using CardState = DeckImportData.CardImportState;
using Rainier.Deck.DeckValidation;
using UnityEngine.UI;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class DeckTests : EngineTest
    {
        // A returning player's decks on the server: a legal one of each named card and basic energies, two more like it, and
        // a small one of one card each.
        private static DeckInfo Deck(string id, string name, int copies)
        {
            var deck = new DeckInfo { id = id, collectionID = id, deckName = name };
            foreach (var card in new[] { "st1_1", "st1_2", "st1_3", "st1_4", "st1_9", "st1_10", "st1_11", "st1_12" }) deck.cards[card] = copies;
            foreach (var (energy, count) in new[] { ("st1_5", 10), ("st1_6", 9), ("st1_7", 9) }) deck.cards[energy] = copies == 4 ? count : 1;
            return deck;
        }

        private MainMenuController hub;
        private HUBDeckSelectController decks;
        private DeckPanel_L panel;
        private readonly List<string> errors = new List<string>();

        // The hub of a returning player with four decks, the decks screen opened with its top bar button.
        private void OpenDecks()
        {
            var server = LocalServer.Instance;
            server.ReadNews.Add("news_1");
            foreach (var deck in new[] { Deck("fire", "Fire Deck", 4), Deck("water", "Water Deck", 4), Deck("small", "Small Deck", 1) }) server.Decks[deck.id] = deck;
            foreach (var energy in server.Decks["fire"].cards.Where(c => c.Key == "st1_5" || c.Key == "st1_6" || c.Key == "st1_7")) server.OwnedCards[energy.Key] = energy.Value;
            hub = Hub();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + stack); };
            decks = hub.deckSelectController;
            panel = decks.GetDeckPanel();
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == decks).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));
        }

        private IEnumerable<string> Listed => decks.GetDeckList().ActiveDeckEntries.Select(e => e.DeckName);

        private void Pick(string id) => Click(decks.GetDeckList().ActiveDeckEntries.Single(e => e.storedDeck.id == id).GetComponent<Button>());

        private static Button PopupButton(string name)
        {
            Button Find() => RainierManager.instance.genericModalPopup.GetComponentsInChildren<Button>().SingleOrDefault(b => b.name == name || b.GetComponentInChildren<TMP_Text>()?.text == name);
            Assert.True(Engine.RunUntil(() => Find(), 60), name);
            return Find();
        }

        private void Create(string option)
        {
            Click(decks.GetDeckList().GetComponentsInChildren<Button>().Single(b => b.name.StartsWith("createDeckPrefab")));
            Click(PopupButton(option));
        }

        // By clicks: the list shows the server's decks; a deck is picked, favourited (saved to the server when the
        // screen is left), found by search, listed again in the other format; the active deck can't be deleted, another one
        // is deleted from the server once confirmed; a new deck is created and opened in the editor.
        [Fact]
        public void DeckListPicksFavouritesSearchesSwitchesFormatDeletesAndCreates()
        {
            OpenDecks();
            var server = LocalServer.Instance;
            Assert.Equal(server.Decks.Values.Select(d => d.deckName).OrderBy(n => n), Listed.OrderBy(n => n));
            Pick("fire");
            Assert.Equal("Fire Deck", panel.GetCurrentSelection().deckName);
            Click(panel.favoriteToggle.MyToggle);
            Assert.Equal("Fire Deck", Listed.First());

            decks.GetComponentsInChildren<TMP_InputField>().Single(f => f.name == "SearchField").text = "WAT";
            Engine.RunFrames(30);
            Assert.Equal(new[] { "Water Deck" }, Listed);
            decks.GetComponentsInChildren<TMP_InputField>().Single(f => f.name == "SearchField").text = "";
            Engine.RunFrames(30);
            Click(decks.GetComponentsInChildren<Button>().Single(b => b.name == "standardFormatButton"));
            Assert.Equal(MatchLogic.GameMode.Expanded, HUBGameModeController.gameMode);
            Assert.Equal(server.Decks.Count, Listed.Count());
            Click(decks.GetComponentsInChildren<Button>().Single(b => b.name == "expandedFormatButton"));
            Assert.Equal(MatchLogic.GameMode.Standard, HUBGameModeController.gameMode);

            Pick("starter-deck");
            Click(panel.deleteDeckButton);
            Assert.Equal("ui_cant_delete_active", RainierManager.instance.genericModalPopup.GetComponentsInChildren<TMP_Text>().Single(t => t.name == "Message").text);
            Click(PopupButton("Cancel"));
            Assert.True(Engine.RunUntil(() => RainierManager.instance.genericModalPopup.Drawer.IsClosed, 60));
            Pick("water");
            Click(panel.deleteDeckButton);
            Click(PopupButton("ui_delete"));
            Assert.True(Engine.RunUntil(() => !server.Decks.ContainsKey("water"), 300));
            Assert.Equal(server.Decks.Count, Listed.Count());

            Create("ui_create_empty_deck");
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.editDeckController && !hub.navBusy, 60));
            Assert.True(Engine.RunUntil(() => server.Decks.Count == Listed.Count() && server.Decks["fire"].IsStarred(MatchLogic.GameMode.Standard), 300));
            Assert.Empty(errors);
        }

        // Ranked in the expanded format (picked on the decks screen): a friend challenge's deck choice opens the decks
        // screen in the standard format, and back on the play screen the ranked expanded choice is restored.
        [Fact]
        public void ChallengeDeckChoiceRestoresRankedExpanded()
        {
            OpenDecks();
            Click(decks.GetComponentsInChildren<Button>().Single(b => b.name == "standardFormatButton"));
            var buttons = hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().ToDictionary(b => b.navDestination, b => b.navButton);
            Click(buttons[hub.playScreenController]);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.playScreenController && !hub.navBusy, 60));
            Object.FindObjectOfType<LANNOLIX.UI.PlaySubGroups.SendJoinMatchOverlayScreenGroup>(true).OpenDeckManager();
            Click(buttons[decks]);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));
            Assert.Equal(MatchLogic.GameMode.Standard, HUBGameModeController.gameMode);
            Click(buttons[hub.playScreenController]);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.playScreenController && !hub.navBusy, 60));
            Engine.RunFrames(2);
            Assert.Equal((MatchLogic.GameplayType.Ranked, MatchLogic.GameMode.Expanded), (HUBGameModeController.gameplayType, HUBGameModeController.gameMode));
        }

        // By clicks: the small deck is opened in the editor, a card stub opens the add-card overlay, its add button
        // adds a copy and its remove button removes it (the validity drawer listing the too-small deck's error); a card held
        // four times in a full deck can't be added again; the overlay's close button hides it, its input blocker with it.
        [Fact]
        public void EditorAddsAndRemovesCardsAndShowsValidity()
        {
            OpenDecks();
            var editor = hub.editDeckController;
            var overlay = OverlayManager.instance.addCardOverlay;
            Button Add() => (Button)typeof(AddCardOverlayManager).GetField("addButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(overlay);
            Button Remove() => (Button)typeof(AddCardOverlayManager).GetField("removeButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(overlay);
            void Edit(string id)
            {
                Pick(id);
                Click(panel.editDeckButton);
                Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == editor && !hub.navBusy, 60));
                Click(editor.GetComponentsInChildren<CardStubParts>().First().CardButton);
                Assert.True(overlay.isActiveAndEnabled);
            }
            Edit("fire");
            Assert.False(Add().interactable);
            CloseOverlays();
            Assert.True(Engine.RunUntil(() => !overlay.isActiveAndEnabled && !OverlayManager.instance.GetComponent<InvisibleUIRaycastTarget>().raycastTarget, 60));
            Click(hub.globalObjects.navBar.backBtnHolder.GetComponentInChildren<Button>());
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));

            Edit("small");
            Click(Add());
            Assert.Equal(12, panel.GetCurrentSelection().size);
            Assert.Contains("deck_validation_error_not_enough_cards", editor.GetComponentsInChildren<DeckValidationInfo>().Select(i => i.GetComponentInChildren<TMP_Text>(true).text));
            Click(Remove());
            Assert.Equal(11, panel.GetCurrentSelection().size);
            Assert.Empty(errors);
        }

        // By clicks: a deck is exported as text and imported back from the create button's drawer as a new
        // deck with the same cards, opened in the editor, and the import's telemetry is sent; a text of no deck is refused
        // with its reasons and adds no deck.
        [Fact]
        public void ExportedDeckImportsBackAndABadImportIsRefused()
        {
            OpenDecks();
            Pick("fire");
            Click(panel.exportDeckButton);
            Assert.True(Engine.RunUntil(() => GUIUtility.systemCopyBuffer.Contains("Sparkfox"), 120));
            Create("ui_import_deck");
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.editDeckController && !hub.navBusy, 300));
            var imported = decks.CurrDeckList.Single(d => d.deckName == "deck_manager_new_deck");
            Assert.Equal(LocalServer.Instance.Decks["fire"].cards, imported.cards);
            Assert.Contains(TelemetryManagerWrapper.instance.manager.SentEvents, e => e.Name == "deck-import" && (string)e.Data["status"] == "VALID_IMPORTED");

            Click(hub.globalObjects.navBar.backBtnHolder.GetComponentInChildren<Button>());
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 60));
            int count = decks.CurrDeckList.Length;
            GUIUtility.systemCopyBuffer = "Daldedor: 0\n";
            Create("ui_import_deck");
            Assert.True(Engine.RunUntil(() => RainierManager.instance.genericModalPopup.GetComponentsInChildren<TMP_Text>().Any(t => t.text == "ui_deck_import_reasons_failed"), 300));
            Assert.Equal(count, decks.CurrDeckList.Length);
            Assert.Empty(errors);
        }

        // By clicks: the rename popup takes the typed name, which the list shows and the server keeps; a blank name
        // keeps the old one.
        [Fact]
        public void DeckIsRenamedAndABlankNameKeepsTheOld()
        {
            OpenDecks();
            Pick("fire");
            var popup = (LandscapeEditDeckNamePopupGroup)panel.editDeckNamePopup;
            Click(panel.editDeckNameButton);
            popup.GetComponentInChildren<TMP_InputField>().text = "Blaze";
            Click(popup.GetComponentsInChildren<Button>().Single(b => b.name == "Done"));
            Assert.Contains("Blaze", Listed);
            Click(panel.editDeckNameButton);
            popup.GetComponentInChildren<TMP_InputField>().text = "   ";
            Click(popup.GetComponentsInChildren<Button>().Single(b => b.name == "Done"));
            Assert.Equal("Blaze", panel.GetCurrentSelection().deckName);
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == hub.playScreenController).navButton);
            Assert.True(Engine.RunUntil(() => LocalServer.Instance.Decks["fire"].deckName == "Blaze", 300));
            Assert.Empty(errors);
        }

        // By clicks: a too-small deck is refused for a test match (its popup), a legal one starts the match.
        [Fact]
        public void TooSmallDeckIsRefusedForATestMatchAndALegalOneStartsIt()
        {
            OpenDecks();
            Pick("small");
            Click(panel.testDeckButton);
            Assert.Equal("invalid_deck", RainierManager.instance.genericModalPopup.GetComponentsInChildren<TMP_Text>().Single(t => t.name == "Title").text);
            Click(PopupButton("Cancel"));
            Assert.Empty(errors);
            Pick("fire");
            Click(panel.testDeckButton);
            Assert.True(Engine.RunUntil(() => MatchManager.instance, 600));
            Assert.Equal("Match_Landscape", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        public override void Dispose()
        {
            DeckValidationUtils.ClearCache();
            base.Dispose();
        }

        // The import rules as DeckImportDataManager reads them from the "deck_import_data" document, and the card database.
        private static DeckImportData ImportRules()
        {
            var db = new GameObject("CardDatabase").AddComponent<CardDatabaseManager>();
            new GameObject("Config").AddComponent<ConfigManager>();
            db.StartCoroutine(db.InitializeManager());
            Assert.True(Engine.RunUntil(() => db.isInitialized, 3000));
            return JObject.Parse(@"{
                numCardsLimit: 60,
                cardLinePattern: '^\\S+ .+$',
                nonBasicEnergyCapturePattern: '^(?<quantity>\\S+) .+ (?<setId>[A-Z][A-Z0-9]+) (?<cardNumber>\\d+)(?<phFlag> PH)?$',
                energyCapturePattern: '^(?<quantity>\\S+) .+ Energy (?<energyIndex>\\d+)$',
                setIdMappings: { ST1: 'ST1' },
                energyNameMappings: { '4': 'st1_5' },
                internalCardIDCapture: '^(?<setId>[^_]+)_(?<cardNum>\\d+)'
            }").ToObject<DeckImportData>();
        }

        [Fact]
        public void ImportReportsNoCardsBadLinesOrTooManyCardsAndSumsRepeatedLines()
        {
            var rules = ImportRules();
            bool created = false;
            System.Func<DeckInfo> create = () => { created = true; return new DeckInfo(); };

            Assert.Equal(Import.NO_CARDS, rules.TryImportDeck("Daldedor: 0\n\n", create).deckImportState);

            var bad = rules.TryImportDeck("4 Sparkfox XX9 1\n2 Odd Energy Energy 7\nx Basic Lightning Energy Energy 4\n3 Basic Lightning Energy Energy 4", create);
            Assert.Equal(Import.INVALID_CARDS, bad.deckImportState);
            Assert.Equal(new[] { CardState.INVALID_SET_ID, CardState.INVALID_ENERGY_INDEX, CardState.INVALID_CARD_QUANTITY },
                bad.invalidCards.Select(c => c.GetCardImportState()));
            Assert.Equal("4 Sparkfox XX9 1", bad.invalidCards[0].ImportLine);

            Assert.Equal(Import.TOO_MANY_CARDS, rules.TryImportDeck("40 Basic Lightning Energy Energy 4\n21 Basic Lightning Energy Energy 4", create).deckImportState);
            Assert.False(created);

            var ok = rules.TryImportDeck("40 Basic Lightning Energy Energy 4\r\n20 Basic Lightning Energy Energy 4", create);
            Assert.Equal(Import.VALID_IMPORTED, ok.deckImportState);
            Assert.Equal(new Dictionary<string, int> { ["st1_5"] = 60 }, ok.deckInfo.cards);
        }
    }
}

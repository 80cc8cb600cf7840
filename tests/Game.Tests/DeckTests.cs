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
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class DeckTests : EngineTest
    {
        // Job 31: the deck manager screen, on activation, lists the player's decks from the inventory: a deck saved with an
        // unlocalized name gets its definition's name (saved to the server), an invalid deck shows its marker, the active
        // deck is selected into the deck panel, and a search narrows the list once typing pauses.
        [Fact]
        public void DeckManagerListsRepairedDecksSelectsOneAndFiltersBySearch()
        {
            var server = LocalServer.Instance;
            server.Decks["d1"] = new DeckInfo { id = "d1", deckName = "(MISSING) deck_fire", deckDefinitionID = "deck_fire", cards = { ["st1_1"] = 1 } };
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["deck_fire"] = "Fire Deck" });
            StartDeckManagers();

            var (screen, list, panel) = DeckSelectScreen();
            screen.OnActivate(null);

            var shown = list.ActiveDeckEntries.ToList();
            Assert.Equal(new[] { "Fire Deck", server.Decks["starter-deck"].deckName }, shown.Select(e => e.GetComponentInChildren<TMP_Text>().text));
            Assert.Equal(new[] { true, false }, shown.Select(e => e.GetComponentsInChildren<UnityEngine.UI.Image>(true).Single(i => i.name == "Invalid").gameObject.activeSelf));
            Assert.Same(shown[1].storedDeck, panel.GetCurrentSelection());
            Assert.Equal(new[] { 0f, 1f }, shown.Select(e => e.GetComponent<CanvasGroup>().alpha));
            Assert.True(Engine.RunUntil(() => server.Decks["d1"].deckName == "Fire Deck", 30));

            screen.OnSearchTextUpdated("STARTER");
            Engine.RunFrames(10);
            Assert.Equal(2, list.ActiveDeckEntries.Count());
            Engine.RunFrames(20);
            Assert.Equal("starter-deck", Assert.Single(list.ActiveDeckEntries).storedDeck.id);
        }

        // Jobs 31 and 33: a deck created from the deck list's button and one imported from the clipboard enter the inventory
        // without an id; the server gives each one, which the listed deck keeps, and once saved both are listed again from
        // the server under those ids. A clipboard text with no cards imports nothing (the reasons drawer it then opens needs
        // the hub's modal builder, left out here).
        [Fact]
        public void CreatedAndImportedDecksGetServerIdsAndAreListedAgain()
        {
            var server = LocalServer.Instance;
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["deck_manager_new_deck"] = "New Deck" });
            StartDeckManagers();
            Start(new GameObject("Telemetry").AddComponent<TelemetryManagerWrapper>());
            new GameObject("DeckImport").AddComponent<DeckImportDataManager>();
            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.pendingPopupOverlay = Make<PurchaseRequestOverlay>("Pending");
            Set(overlays.pendingPopupOverlay, "text", Text("PendingText", overlays.pendingPopupOverlay.transform));
            Set(overlays.pendingPopupOverlay, "closeButton", Make<UnityEngine.UI.Button>("Close", overlays.pendingPopupOverlay.transform));
            var (screen, list, panel) = DeckSelectScreen();
            screen.OnActivate(null);

            screen.CreateEmptyStandardDeck();
            var created = panel.GetCurrentSelection();
            Assert.Equal("New Deck", created.deckName);
            Assert.NotNull(created.id);

            GUIUtility.systemCopyBuffer = "Daldedor: 1\n4 Sparkfox ST1 1\n\nEnergy: 1\n10 Basic Lightning Energy Energy 1\n";
            screen.BeginImportDeckFromClipboard();
            Assert.True(Engine.RunUntil(() => panel.GetCurrentSelection() != created, 200, 0.1f));
            var imported = panel.GetCurrentSelection();
            Assert.Equal(new Dictionary<string, int> { ["st1_1"] = 4, ["st1_5"] = 10 }, imported.cards);
            Assert.Equal("New Deck 2", imported.deckName);
            Assert.NotNull(imported.id);
            Assert.NotEqual(created.id, imported.id);
            Assert.Equal(new[] { "starter-deck" }, server.Decks.Keys);

            GUIUtility.systemCopyBuffer = "Daldedor: 0\n";
            screen.BeginImportDeckFromClipboard();
            Assert.True(Engine.RunUntil(() => overlays.pendingPopupOverlay.GetComponentInChildren<TMP_Text>(true).text == "ui_deck_import_failed", 200, 0.1f));
            Engine.RunFrames(20, 0.1f);
            Assert.Same(imported, panel.GetCurrentSelection());
            Assert.Equal(3, list.ActiveDeckEntries.Count());

            PlayerInventoryManager.instance.SaveDecksToServiceAsync(true).Wait();
            Assert.Equal(new[] { "New Deck", "New Deck 2" }, new[] { created.id, imported.id }.Select(id => server.Decks[id].deckName));
            InventoryService.deck.ClearCache();
            var listed = InventoryService.deck.GetCollectionsAsync(null, null, true).Result;
            Assert.Equal(new[] { "starter-deck", created.id, imported.id }.OrderBy(id => id), listed.Keys.OrderBy(id => id));
            Assert.Equal(10, listed[imported.id].cards["st1_5"]);
        }

        // The deck list screen as its scene holds it: the list with its entry prefab, the settings drawer and the deck panel.
        private static (HUBDeckSelectController, DeckSelectList, DeckPanel_L) DeckSelectScreen()
        {
            var go = new GameObject("DeckSelect", typeof(RectTransform));
            go.SetActive(false);
            var screen = go.AddComponent<HUBDeckSelectController>();
            var list = go.AddComponent<DeckSelectList>();
            var prefab = new GameObject("Entry", typeof(RectTransform));
            var entry = prefab.AddComponent<DeckSelectEntry>();
            var display = prefab.AddComponent<DeckInfoDisplay>();
            var name = new GameObject("Name").AddComponent<TextMeshProUGUI>().gameObject.AddComponent<LocText>();
            name.transform.SetParent(prefab.transform);
            Set(display, "deckName", name);
            Set(entry, "deckInfoDisplay", display);
            Set(entry, "selectionMarker", prefab.AddComponent<CanvasGroup>());
            Set(entry, "activeDeckIcon", prefab.AddComponent<UnityEngine.UI.Image>());
            var invalid = new GameObject("Invalid").AddComponent<UnityEngine.UI.Image>();
            invalid.transform.SetParent(prefab.transform);
            Set(entry, "invalidDeckIcon", invalid);
            var content = new GameObject("Content").transform;
            content.SetParent(go.transform);
            Set(list, "deckOptionParent", content);
            Set(list, "deckEntryPrefab", entry);
            var panel = new GameObject("DeckPanel").AddComponent<DeckPanel_L>();
            panel.deckSelectController = screen;
            Set(screen, "deckList", list);
            Set(screen, "settingsDrawer", go.AddComponent<DeckSelectSettings>());
            Set(screen, "deckPanel", panel);
            go.SetActive(true);
            screen.Initialize();

            return (screen, list, panel);
        }

        // Job 34: the deck title bar hands a new name to the save callback; a blank name puts the old one back.
        [Fact]
        public void TitleBarSubmitsANewNameAndRestoresTheOldOneWhenBlank()
        {
            var go = new GameObject("DeckTitle");
            var field = go.AddComponent<TMP_InputField>();
            var bar = go.AddComponent<DeckTitleEditBar>();
            field.onSubmit.AddListener(bar.OnSubmitName);
            field.text = "Old Deck";
            var saved = new List<string>();

            bar.StartEditing(saved.Add);
            Assert.True(field.interactable);
            field.text = "New Deck";
            field.onSubmit.Invoke(field.text);
            Assert.False(field.interactable);

            bar.StartEditing(saved.Add);
            field.text = "   ";
            field.onSubmit.Invoke(field.text);

            Assert.Equal(new[] { "New Deck" }, saved);
            Assert.Equal("New Deck", field.text);
        }

        public override void Dispose()
        {
            DeckValidationUtils.ClearCache();
            base.Dispose();
        }

        private static void Start(ManagerBase manager)
        {
            manager.StartCoroutine(manager.InitializeManager());
            Assert.True(Engine.RunUntil(() => manager.isInitialized, 3000), manager.GetType().Name);
        }

        // The managers the hub's deck screens rest on, started as the start-up does for a signed-in player.
        private static DeckValidationManager StartDeckManagers()
        {
            LocalServer.Instance.SignIn("token", null);
            new RainierClientSDK.ClientHandler();
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            Start(config.AddComponent<ConfigManager>());
            Start(new GameObject("CardDatabase").AddComponent<CardDatabaseManager>());
            new GameObject("CommandLine").AddComponent<LANNOLIX.Rainier.Client3rdParty.Core.CommandLineOptionsProvider>();
            Start(new GameObject("PlayerInventory").AddComponent<PlayerInventoryManager>());
            var validation = new GameObject("DeckValidation").AddComponent<DeckValidationManager>();
            Start(validation);
            return validation;
        }

        // Job 32, at DataRowDeck (HUBEditDeckController.SetupForDeck wraps the deck in one and its Add/RemoveCard call it;
        // the editor's panels are scene objects): edits are revalidated against the shipped standard rules, a fifth copy
        // is refused, and the inventory's delayed save puts the edited deck on the server.
        [Fact]
        public void EditedDeckIsRevalidatedAndAutosavedToTheServer()
        {
            var server = LocalServer.Instance;
            var validation = StartDeckManagers();

            var decks = new Dictionary<string, DeckInfo>();
            InventoryService.deck.GetCachedCollections(ref decks);
            var deck = new DataRowDeck(decks["starter-deck"]);
            string format = validation.CurrentFormat;
            var sparkfox = CardDatabaseManager.instance.TryGetCardFromDatabase("st1_1");
            Assert.True(deck.IsValid(format));
            Assert.False(deck.CanAddCard(sparkfox, format));

            deck.RemoveCard(sparkfox);
            deck.UpdateWorkingDeckValidity();
            Assert.False(deck.IsValid(format));
            Assert.True(deck.CanAddCard(sparkfox, format));
            Engine.RunFrames(29, 1f);
            Assert.Equal(4, server.Decks["starter-deck"].cards["st1_1"]);
            Engine.RunFrames(2, 1f);
            Assert.Equal(3, server.Decks["starter-deck"].cards["st1_1"]);

            deck.AddCard(sparkfox);
            Assert.True(deck.IsValid(format));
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

        // Job 33, at DeckImportData (the export button and the clipboard import need OverlayManager and the config
        // service of a scene): a deck is written as text by category and the text imports back as the same deck.
        [Fact]
        public void ExportedDeckTextImportsBackAsTheSameDeck()
        {
            // The named-card limit comes from the shipped standard deck rules, read as DeckValidationManager reads them.
            LocalServer.Instance.SignIn("token", null);
            new RainierClientSDK.ClientHandler();
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            Start(config.AddComponent<ConfigManager>());
            var rulesTask = DeckValidationUtils.GetRulesAsync(DeckFormat.Standard,
                new SharedLogicUtils.source.DeckValidation.RulesManifestIdProvider(ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader(), null));
            Assert.True(Engine.RunUntil(() => rulesTask.IsCompleted, 3000));
            var rules = ImportRules();
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["ui_deck_export_daldedor"] = "Daldedor: {0}", ["ui_deck_export_trainer"] = "Trainer: {0}",
                ["ui_deck_export_energy"] = "Energy: {0}", ["ui_deck_export_total_cards"] = "Total Cards: {0}"
            });
            var deck = new DeckInfo { cards = { ["st1_1"] = 4, ["st1_9"] = 2, ["st1_5"] = 10, ["st9_1"] = 1 } };

            string text = rules.ExportDeckToText(deck);
            Assert.Equal("Daldedor: 1\n4 Sparkfox ST1 1\n\nTrainer: 1\n2 Field Kit ST1 9\n\nEnergy: 1\n10 Basic Lightning Energy ST1 5\n\nTotal Cards: 16\n", text);

            var imported = rules.TryImportDeck(text, () => new DeckInfo { id = "new" });
            Assert.Equal(Import.VALID_IMPORTED, imported.deckImportState);
            Assert.Equal("new", imported.deckInfo.id);
            Assert.Equal(new Dictionary<string, int> { ["st1_1"] = 4, ["st1_9"] = 2, ["st1_5"] = 10 }, imported.deckInfo.cards);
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

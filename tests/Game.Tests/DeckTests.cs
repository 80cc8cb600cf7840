using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using RainierClientSDK.Inventory;
using SharedSDKUtils;
using StandInServer;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DeckTests : EngineTest
    {
        // Job 31, at the deck-name repair HUBDeckSelectController.CurrDeckList runs when it reads the deck list
        // (the controller is not in the build): a deck saved with an unlocalized name gets its definition's name and is saved.
        [Fact]
        public void DeckListRepairsUnlocalizedDeckNamesAndSavesThem()
        {
            var server = LocalServer.Instance;
            server.Decks["d1"] = new DeckInfo { id = "d1", deckName = "(MISSING) deck_fire", deckDefinitionID = "deck_fire" };
            server.Decks["d2"] = new DeckInfo { id = "d2", deckName = "(missing) mine" };
            server.SignIn("token", null);
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["deck_fire"] = "Fire Deck" });

            var cached = new Dictionary<string, DeckInfo>();
            InventoryService.deck.GetCachedCollections(ref cached);
            var localizer = new DeckNameLocalizer(cached.Values.ToArray());
            Assert.False(localizer.CorrectCachedDeckCollectionNamesLocalization(null, InventoryService.deck));
            Assert.True(localizer.CorrectCachedDeckCollectionNamesLocalization(LocalizationManager.Instance, InventoryService.deck));
            InventoryService.deck.SaveCollectionsAsync(e => { }).Wait();

            Assert.Equal("Fire Deck", server.Decks["d1"].deckName);
            Assert.Equal("(missing) mine", server.Decks["d2"].deckName);
            Assert.False(localizer.CorrectCachedDeckCollectionNamesLocalization(LocalizationManager.Instance, InventoryService.deck));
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
    }
}

using System.Collections.Generic;
using System.Linq;
using SharedLogicUtils.source.DataTypes;
using SharedSDKUtils;
using StandInServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The profile's outfit editor from the hub of the program's own start, opened by the top bar's nav button (its category buttons and item buttons clicked),
    // with the shipped outfit data (hair and the first hat owned by every player, a hat priced in soft and one in hard currency).
    public class AvatarTests : EngineTest
    {
        [Fact]
        public void OutfitItemsArePickedBoughtOrRefusedAndTheGenderSwitchReloadsTheLists()
        {
            var server = LocalServer.Instance;
            server.ReadNews.Add("news_1");
            var hub = SceneBuilding.Hub();
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            var (screen, profile) = (hub.profileScreenController, hub.profileController);
            SceneBuilding.Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(n => n.navDestination == screen).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == screen && !hub.navBusy, 120));
            string outfitId = RainierClientSDK.Inventory.InventoryService.currentOutfit.id;
            string Worn(AvatarCustomizationType type) => server.Outfits[outfitId].customizations[type];
            CustomizationItem[] Shown() => profile.GetComponentsInChildren<CustomizationItem>();
            // A category's button shows its items in the grid; an item is picked by its own button.
            int Pick(AvatarCustomizationType type, string id)
            {
                SceneBuilding.Click(profile.GetComponentsInChildren<AvatarCustomizationGridItem>().Single(c => c.name == type.ToString()).GetComponent<UnityEngine.UI.Button>());
                int index = profile.GetSortedCustomizationsForType(type).FindIndex(d => d.ID == id);
                SceneBuilding.Click(Shown().Single(i => i.Index == index).mBtn);
                return index;
            }
            Pick(AvatarCustomizationType.Hat, "hat_m_001-001");
            Assert.Equal(new[] { "hat_m_none", "hat_m_001-001", "hat_m_002-001", "hat_m_003-001" }, profile.GetSortedCustomizationsForType(AvatarCustomizationType.Hat).Select(d => d.ID));
            Assert.Equal(4, Shown().Length);
            Pick(AvatarCustomizationType.Hair, "hair_m_002-001");
            Assert.Equal(3, Shown().Length);

            // A priced item: the first tap previews it, the second asks; purchase buys it for its soft price and wears it.
            var popup = RainierManager.instance.genericModalPopup;
            long soft = server.Currencies[CurrencyType.Soft];
            SceneBuilding.Click(Shown()[Pick(AvatarCustomizationType.Hat, "hat_m_002-001")].mBtn);
            Assert.True(profile._purchaseConfirmIsOpen);
            SceneBuilding.Click(popup.GetComponentsInChildren<UnityEngine.UI.Button>().Last());
            Assert.True(Engine.RunUntil(() => Worn(AvatarCustomizationType.Hat) == "hat_m_002-001", 300));
            Assert.Equal((soft - 300, 1), (server.Currencies[CurrencyType.Soft], server.OwnedOutfitItems["hat_m_002-001"]));
            // The success message stays up for a second of real time before the purchase closes it.
            Assert.True(Engine.RunUntil(() => { System.Threading.Thread.Sleep(2); return !OverlayManager.instance.IsCurrentOverlay(OverlayManager.instance.pendingPopupOverlay); }, 1000));
            // One priced in hard currency, which the player lacks: refused, nothing charged or granted.
            SceneBuilding.Click(Shown()[Pick(AvatarCustomizationType.Hat, "hat_m_003-001")].mBtn);
            // The player answers once the confirmation is up (the last one's closing may still run).
            Assert.True(Engine.RunUntil(() => popup.Drawer.OpenState == ModalElementContainer.State.Open, 120));
            SceneBuilding.Click(popup.GetComponentsInChildren<UnityEngine.UI.Button>().Last());
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.IsCurrentOverlay(OverlayManager.instance.errorOverlay), 300));
            Assert.Equal((soft - 300, 0L), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Hard]));
            Assert.False(server.OwnedOutfitItems.ContainsKey("hat_m_003-001"));
            // The purchase's pending popup, opened over another overlay and closed, logged no error.
            Assert.Empty(errors);
            SceneBuilding.CloseOverlays();
            // The top category shows its one top; leaving the profile saves the outfit picked.
            SceneBuilding.Click(profile.GetComponentsInChildren<AvatarCustomizationGridItem>().Single(c => c.name == "Torso").GetComponent<UnityEngine.UI.Button>());
            Assert.Single(Shown());
            SceneBuilding.Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(n => n.navDestination == hub.deckSelectController).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.deckSelectController && !hub.navBusy, 120));
            Assert.Equal(("hat_m_002-001", "hair_m_002-001"), (Worn(AvatarCustomizationType.Hat), Worn(AvatarCustomizationType.Hair)));
            SceneBuilding.Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(n => n.navDestination == screen).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == screen && !hub.navBusy, 120));

            SceneBuilding.Click(screen.GetComponentsInChildren<UnityEngine.UI.Toggle>().Single(t => t.name == "Female"));
            Engine.RunFrames(30);
            Assert.Equal(AvatarLookType.Female, server.CurrentLook);
            Assert.Equal(new[] { "hat_f_none", "hat_f_001-001", "hat_f_002-001" }, profile.GetSortedCustomizationsForType(AvatarCustomizationType.Hat).Select(d => d.ID));
        }

        // From the hub of a returning player: the deck screen's test button starts an offline test match of the
        // selected deck against the bot, for which the client set no outfit; the opponent is loaded in the client's default
        // outfit (its avatar, hair, top, legs and shoes, each in its slot; no art ships, so the outfit is read from what the
        // opponent's avatar is loading).
        [Fact]
        public void AnOpponentWithNoOutfitIsDressedInTheDefaultOutfit()
        {
            LocalServer.Instance.ReadNews.Add("news_1");
            var hub = SceneBuilding.Hub();
            var decks = hub.deckSelectController;
            SceneBuilding.Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(n => n.navDestination == decks).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == decks && !hub.navBusy, 120));
            SceneBuilding.Click(decks.GetDeckPanel().testDeckButton);
            T Field<T>(object holder, string name) => (T)holder.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(holder);
            var opponent = Field<AvatarBaseController>(AvatarManager.instance, "_opponentAvatarController");
            var outfit = Field<Dictionary<AvatarCustomizationType, string>>(AvatarManager.instance, "_opponentCustomizationDictionary");
            Assert.True(Engine.RunUntil(() => outfit.Count > 0 && opponent.IsLoaded, 900));
            Assert.Null(NetworkMatchController.playerDetails[1].outfit);
            Assert.Equal(new[] { "avatar_m_001-001", "hair_m_015-001", "upper_m_001-001", "lower_m_001-001", "shoe_m_004-001" },
                new[] { AvatarCustomizationType.Gender, AvatarCustomizationType.Hair, AvatarCustomizationType.Top, AvatarCustomizationType.Bottom, AvatarCustomizationType.Shoes }.Select(t => outfit[t]));
        }
    }
}

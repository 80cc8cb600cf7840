using System.Collections.Generic;
using System.Linq;
using SharedLogicUtils.source.DataTypes;
using SharedSDKUtils;
using StandInServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 58 and 20: the profile's outfit editor from the hub of the program's own start, with the shipped outfit data
    // (hair and the first hat owned by every player, a hat priced in soft and one in hard currency).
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
            SceneBuilding.Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == screen).navButton);
            Engine.RunFrames(30);
            Assert.Same(screen, hub.navigation.currentScreen);
            var groups = new[] { "Customize", "Stats" }.Select(n => screen.transform.Find(n).GetComponent<AnimatedSetActive>()).ToArray();
            screen.ShowStats();
            Assert.Equal((false, true), (groups[0].currentlyVisible, groups[1].currentlyVisible));
            screen.ShowCustomizations();
            Assert.Equal((true, false), (groups[0].currentlyVisible, groups[1].currentlyVisible));
            string outfitId = RainierClientSDK.Inventory.InventoryService.currentOutfit.id;
            string Worn(AvatarCustomizationType type) => server.Outfits[outfitId].customizations[type];
            int Pick(AvatarCustomizationType type, string id)
            {
                profile.SelectCategory((int)type);
                int index = profile.GetSortedCustomizationsForType(type).FindIndex(d => d.ID == id);
                profile.SelectItemByID(index);
                return index;
            }
            Pick(AvatarCustomizationType.Hat, "hat_m_001-001");
            Assert.Equal(new[] { "hat_m_none", "hat_m_001-001", "hat_m_002-001", "hat_m_003-001" }, profile.GetSortedCustomizationsForType(AvatarCustomizationType.Hat).Select(d => d.ID));
            Pick(AvatarCustomizationType.Hair, "hair_m_002-001");
            profile.SaveCustomizations();
            Engine.RunFrames(10);
            Assert.Equal(("hat_m_001-001", "hair_m_002-001"), (Worn(AvatarCustomizationType.Hat), Worn(AvatarCustomizationType.Hair)));

            // A priced hat: the first tap previews it, the second asks; purchase buys it for its soft price and wears it.
            var popup = RainierManager.instance.genericModalPopup;
            long soft = server.Currencies[CurrencyType.Soft];
            profile.SelectItemByID(Pick(AvatarCustomizationType.Hat, "hat_m_002-001"));
            Assert.True(profile._purchaseConfirmIsOpen);
            popup.GetComponentsInChildren<UnityEngine.UI.Button>().Last().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Worn(AvatarCustomizationType.Hat) == "hat_m_002-001", 300));
            Assert.Equal((soft - 300, 1), (server.Currencies[CurrencyType.Soft], server.OwnedOutfitItems["hat_m_002-001"]));
            // One priced in hard currency, which the player lacks: refused, nothing charged or granted.
            profile.SelectItemByID(Pick(AvatarCustomizationType.Hat, "hat_m_003-001"));
            popup.GetComponentsInChildren<UnityEngine.UI.Button>().Last().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.IsCurrentOverlay(OverlayManager.instance.errorOverlay), 300));
            Assert.Equal((soft - 300, 0L), (server.Currencies[CurrencyType.Soft], server.Currencies[CurrencyType.Hard]));
            Assert.False(server.OwnedOutfitItems.ContainsKey("hat_m_003-001"));
            // The purchase's pending popup, opened over another overlay and closed, logged no error.
            Assert.Empty(errors);

            screen.GetComponentsInChildren<UnityEngine.UI.Toggle>().Single(t => t.name == "Female").isOn = true;
            Engine.RunFrames(30);
            Assert.Equal(AvatarLookType.Female, server.CurrentLook);
            Assert.Equal(new[] { "hat_f_none", "hat_f_001-001", "hat_f_002-001" }, profile.GetSortedCustomizationsForType(AvatarCustomizationType.Hat).Select(d => d.ID));
        }

        // Job 59, at AvatarManager.LoadLighting after the manager has placed its avatar groups (InstantiateNecessaryObjects,
        // with the prefabs its Initialize loads from Resources handed in): the match lighting rig is spawned from the lighting
        // pool under the player's lighting holder, and the holder goes back under the player avatar's model.
        [Fact]
        public void MatchLightingIsSpawnedUnderThePlayersLightingHolder()
        {
            Transform Group(string name)
            {
                var root = new GameObject(name);
                root.AddComponent<AvatarBaseController>();
                new GameObject("Model").transform.SetParent(root.transform, false);
                new GameObject("LightingHolder").transform.SetParent(root.transform, false);
                return root.transform;
            }
            var avatars = new GameObject("AvatarManager").AddComponent<AvatarManager>();
            var fields = new[] { ("_playerAvatarGroup", Group("PlayerGroup")), ("_opponentAvatarGroup", Group("OpponentGroup")),
                ("_globalPlayerAvatarDirectionalLighting", new GameObject("PlayerLight").transform), ("_globalOpponentAvatarDirectionalLighting", new GameObject("OpponentLight").transform) };
            foreach (var (field, value) in fields)
                typeof(AvatarManager).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(avatars, value);
            typeof(AvatarManager).GetMethod("InstantiateNecessaryObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(avatars, null);
            var resources = new GameObject("ResourceManager").AddComponent<ResourceManager>();
            resources._matchLighting = new GameObject("MatchLighting").transform;
            PathologicalGames.PoolManager.Pools.Create("AvatarLighting");

            avatars.LoadLighting(true, AvatarLighting.Match);

            var player = avatars.transform.GetComponentsInChildren<AvatarBaseController>()[0].transform;
            var holder = player.Find("Model/LightingHolder");
            Assert.NotNull(holder);
            Assert.NotNull(holder.Find("PlayerLight(Clone)"));
            Assert.Contains(holder.Cast<Transform>(), t => t.name.StartsWith("MatchLighting"));
        }
    }
}

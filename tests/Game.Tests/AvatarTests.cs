using System.Linq;
using SharedSDKUtils;
using StandInServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 58: avatar outfit editing. HUBProfileController.AddToInventory/SaveCustomizations hand the chosen item to the
    // player inventory's AvatarCustomizationPlayerInventory (the controller's item lists come from the profile scene).
    public class AvatarTests : EngineTest
    {
        [Fact]
        public void OwnedOutfitItemIsSavedToTheServerAndAnUnownedOneOnlyPreviewed()
        {
            var server = LocalServer.Instance;
            server.OwnedOutfitItems["hair_m_015-001"] = 1;
            server.SignIn("token", null);
            var db = new GameObject("CardDatabase").AddComponent<CardDatabaseManager>();
            new GameObject("Config").AddComponent<ConfigManager>();
            db.StartCoroutine(db.InitializeManager());
            new GameObject("CommandLine").AddComponent<LANNOLIX.Rainier.Client3rdParty.Core.CommandLineOptionsProvider>();
            var inventory = new GameObject("PlayerInventory").AddComponent<PlayerInventoryManager>();
            inventory.StartCoroutine(inventory.InitializeManager());
            Assert.True(Engine.RunUntil(() => inventory.isInitialized, 3000));
            var outfits = inventory.AvatarCustomizations;
            outfits.InitializeCurrentOutfit();
            string outfitId = outfits._currentOutfit.id;

            outfits.SaveAvatarItemToInventoryAndService(AvatarCustomizationType.Hair, "hair_m_015-001");
            outfits.SaveAvatarItemToInventoryAndService(AvatarCustomizationType.Upper, "upper_m_999-001");
            Engine.RunFrames(10);

            Assert.Equal("hair_m_015-001", server.Outfits[outfitId].customizations[AvatarCustomizationType.Hair]);
            Assert.False(server.Outfits[outfitId].customizations.ContainsKey(AvatarCustomizationType.Upper));
            Assert.True(outfits.HasBeenInitialized());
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

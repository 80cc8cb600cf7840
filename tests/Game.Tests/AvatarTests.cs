using System.Threading;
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
            Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return inventory.isInitialized; }, 3000));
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
    }
}

using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 39-42: matchmaking and the legacy lobby front end.
    public class MatchmakingTests : EngineTest
    {
        // Job 39: private-lobby matchmaking, at the lobby field's input filter LobbyCodeValidator (HUBRankedController.Play
        // needs the hub scene's AvatarManager, OverlayManager and audio collection).
        [Fact]
        public void LobbyCodeInputKeepsLettersAndDigitsUpperCasedAndRejectsTheRest()
        {
            Assert.Equal("AZQ09", new string("aZq09".Select(c => LobbyCodeValidator.Validate("", 0, c)).ToArray()));
            foreach (char c in new[] { '-', ' ', '_', 'é', 'ß', '{' })
            {
                Assert.Equal('\0', LobbyCodeValidator.Validate("AB", 2, c));
            }
        }

        // Job 42: the legacy name entry restores the saved name and server addresses, shows the address fields only for
        // the custom server choice, and Confirm starts the connecting animation.
        [Fact]
        public void NameEntryRestoresSavedAddressesAndConfirmStartsConnecting()
        {
            PlayerPrefs.SetString("playerName", "Ash");
            PlayerPrefs.SetInt("restDropdown", 1);
            PlayerPrefs.SetString("restAddr", "http://localhost:8080");
            PlayerPrefs.SetString("wsAddr", "ws://localhost:8081");
            new GameObject("FrontEnd").AddComponent<Animator>().gameObject.AddComponent<FrontEndMenuManager>();
            var loading = new GameObject("Loading").AddComponent<Animator>();
            loading.gameObject.AddComponent<FrontEndLoadingAnimManager>();
            var go = new GameObject("NameEntry");
            go.SetActive(false);
            var animator = go.AddComponent<Animator>();
            var entry = go.AddComponent<NameEntryConfirmButtonActions>();
            entry.inputText = new GameObject("Name").AddComponent<TMP_InputField>();
            entry.restDropdown = new GameObject("Rest").AddComponent<TMP_Dropdown>();
            entry.restDropdown.AddOptions(new System.Collections.Generic.List<string> { "Local", "Custom" });
            entry.restAddressText = new GameObject("RestAddr").AddComponent<TMP_InputField>();
            entry.wsAddressText = new GameObject("WsAddr").AddComponent<TMP_InputField>();
            go.SetActive(true);
            Engine.Step();

            Assert.Equal(("Ash", 1, "http://localhost:8080", "ws://localhost:8081"),
                (entry.inputText.text, entry.restDropdown.value, entry.restAddressText.text, entry.wsAddressText.text));
            entry.OnDropDownChange();
            Assert.True(entry.restAddressText.gameObject.activeSelf && entry.wsAddressText.gameObject.activeSelf);
            entry.restDropdown.value = 0;
            entry.OnDropDownChange();
            Assert.False(entry.restAddressText.gameObject.activeSelf || entry.wsAddressText.gameObject.activeSelf);

            entry.Confirm();
            Engine.RunFrames(2);
            Assert.True(animator.GetBool("Disabled"));
            Assert.True(loading.GetBool("LoadStart"));
        }

        // Job 41, up to the versus animation's idle state (the additive scene's Animator controller reaches it; the intro
        // poses then wait for the avatar controllers): names and catchphrase shown, and the versus screen opened once the
        // opponent avatar load reports back.
        [Fact]
        public void VersusScreenShowsBothPlayersAndOpensWhenTheOpponentAvatarIsLoaded()
        {
            LANNOLIX.Localization.LocalizationManager.Instance.SetLocalizationTable(new System.Collections.Generic.Dictionary<string, string> { ["catch_hi"] = "Hi there!" });
            var music = new GameObject("Music").AddComponent<GlobalAudioCollection>();
            music.globalMusic = music.gameObject.AddComponent<AudioControlHook>();
            new GameObject("Inventory").AddComponent<PlayerInventoryManager>();
            new GameObject("Avatars").AddComponent<AvatarManager>();
            var me = new SharedSDKUtils.PlayerDetails { playerName = "Ash{#1234}", outfit = new SharedLogicUtils.DataTypes.Outfit() };
            var them = new SharedSDKUtils.PlayerDetails { playerName = "Bot", outfit = new SharedLogicUtils.DataTypes.Outfit() };
            them.outfit.customizations[SharedSDKUtils.AvatarCustomizationType.Catchphrase] = "catch_hi";
            them.outfit.customizations[SharedSDKUtils.AvatarCustomizationType.IntroAnimation] = "pose_wave";
            NetworkMatchController.playerDetails = NetworkMatchController.isPlayer1 ? new[] { me, them } : new[] { them, me };
            Engine.Step();

            var go = new GameObject("VersusScreenGroup");
            go.SetActive(false);
            var versus = go.AddComponent<VersusScreenController>();
            var screen = new GameObject("Versus");
            var texts = new TextMeshProUGUI[3];
            string[] fields = { "playerName", "opponentName", "opponentCatchphrase" };
            for (int i = 0; i < 3; i++)
            {
                var text = new GameObject(fields[i]);
                texts[i] = text.AddComponent<TextMeshProUGUI>();
                Set(versus, fields[i], text.AddComponent<LANNOLIX.Localization.LocText>());
            }
            Set(versus, "playerCatchphrase", new GameObject("playerCatchphrase").AddComponent<LANNOLIX.Localization.LocText>());
            Set(versus, "versusScreen", screen);
            Set(versus, "animation", go.AddComponent<Animator>());
            go.SetActive(true);
            Engine.Step();

            Assert.Equal(("Ash", "Bot", "Hi there!"), (texts[0].text, texts[1].text, texts[2].text));
            Assert.True(Engine.RunUntil(() => screen.activeSelf, 10));
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}

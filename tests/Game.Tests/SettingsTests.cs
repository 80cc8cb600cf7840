using System.Collections.Generic;
using System.Reflection;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Display, audio and language settings, from the settings screens the hub and match menus hold.
    public class SettingsTests : EngineTest
    {

        // From the hub's settings page (opened from the overflow menu): the display size list shows the resolutions
        // with the stored one; a chosen one asks with the popup's cancel and confirm: cancel goes back to the old one, confirm
        // keeps it; the music and effects volumes dragged on their sliders are kept, and the mute toggles mute the music and
        // the effects (kept in the preferences).
        [Fact]
        public void SettingsPageSetsDisplaySizeVolumesAndMutes()
        {
            HubNewsRead();
            var resolution = ResolutionManager.instance;
            var audio = RainierAudio.instance;
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            var settings = OpenSettingsPage();
            var dropdown = settings.GetComponentInChildren<TMP_Dropdown>();
            Assert.Equal(new[] { "2560 x 1440", "1920 x 1080", "1600 x 900", "1366 x 768", "1280 x 720" }, dropdown.options.ConvertAll(o => o.text));
            int stored = resolution.selectedResolution;
            Assert.Equal(stored, dropdown.value);
            Assert.Equal(resolution.supportedResolutions[stored].ToString(), dropdown.captionText.text);

            foreach (int answer in new[] { 0, 1 })
            {
                dropdown.value = 3; // the player's pick in the list
                Engine.RunFrames(20);
                Assert.True(popup.IsOpen);
                Assert.Equal(new[] { "global_cancel", "Global_Confirm" }, popup.BottomButtons.ConvertAll(b => b.gameObject.activeInHierarchy ? b.GetComponentInChildren<TMP_Text>().text : null));
                Click(popup.BottomButtons[answer]);
                Engine.RunFrames(20);
                Assert.True(popup.IsClosed);
                Assert.Equal(answer == 0 ? stored : 3, resolution.selectedResolution);
                Assert.Equal(resolution.selectedResolution, dropdown.value);
            }
            // The player's drags of the volume sliders.
            settings.transform.Find("Music").GetComponent<Slider>().value = 0.35f;
            settings.transform.Find("Effects").GetComponent<Slider>().value = 0.6f;
            Assert.Equal((0.35f, 0.6f), (audio.GlobalMusicVolume, audio.GlobalSFXVolume));

            foreach (string mute in new[] { "MuteMusic", "MuteEffects" })
            {
                var toggle = settings.transform.Find(mute).GetComponent<Toggle>();
                Assert.True(toggle.isOn);
                Click(toggle);
            }
            Assert.True(audio.manager.GetMusicMute() && audio.manager.GetSFXMute());
            Assert.Equal((1, 1), (PlayerPrefs.GetInt(RainierAudio.IS_MUSIC_MUTED_KEY), PlayerPrefs.GetInt(RainierAudio.IS_SFX_MUTED_KEY)));
        }

        [Fact]
        public void ForcedResolutionFromPreferencesIsAppliedAtStartElseA720pWindow()
        {
            new GameObject("Resolution").AddComponent<OSXSetResolution>();
            Engine.Step();
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));

            PlayerPrefs.SetInt("ForcedResolutionWidth", 1600);
            PlayerPrefs.SetInt("ForcedResolutionHeight", 900);
            PlayerPrefs.SetInt("ForcedFullScreen", 1);
            new GameObject("Resolution").AddComponent<OSXSetResolution>();
            Engine.Step();
            Assert.Equal((1600, 900, FullScreenMode.ExclusiveFullScreen), (Screen.width, Screen.height, Screen.fullScreenMode));
        }

        // From the hub's settings page: the button of the language in use does nothing; picking another asks first
        // (cancel keeps the language), confirming saves the new language and restarts the game, which reaches the hub in it.
        [Fact]
        public void PickedLanguageIsConfirmedThenSavedAndTheGameRestarts()
        {
            HubNewsRead();
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            var languages = OpenSettingsPage().transform.Find("Languages");
            Click(ButtonOf(languages, "Locale_en"));
            Engine.RunFrames(10, 0.1f);
            Assert.True(popup.IsClosed);

            foreach (int answer in new[] { 0, 1 })
            {
                Click(ButtonOf(languages, "Locale_fr"));
                Engine.RunFrames(10, 0.1f);
                Assert.True(popup.IsOpen);
                Assert.Equal("Play in fr?", popup.GetComponentInChildren<SimpleMessageModalOption>().GetComponentInChildren<TMP_Text>().text);
                Assert.Equal(new[] { "global_cancel", "Global_Confirm" }, popup.BottomButtons.ConvertAll(b => b.gameObject.activeInHierarchy ? b.GetComponentInChildren<TMP_Text>().text : null));
                Click(popup.BottomButtons[answer]);
                Engine.Step();
                Assert.Equal(answer == 0 ? "en" : "fr", LocalizationManager.Instance.localizationSettings.GetLanguageTag());
            }
            Assert.Equal(GameManager.RestartSceneName, SceneManager.GetActiveScene().name);

            // The restarted start (signed in by the debug login again, as the player's launch argument has it) reaches the hub
            // again in the new language, with its own asset manifest and tables.
            var first = GameManager.instance;
            Assert.True(Engine.RunUntil(() => GameManager.instance != first, 60));
            GameManager.instance.GetComponentInChildren<LoginManager>(true).SkipDebug();
            Assert.True(Engine.RunUntil(() => GameManager.instance.finishedLoading || GameManager.instance.errorCode != null, 5000));
            Assert.Null(GameManager.instance.errorCode);
            Assert.True(Engine.RunUntil(() => RainierManager.instance._mainMenuController is MainMenuController hub && hub && hub.isInitialized && hub.navigation.currentScreen, 60));
            Assert.Equal("Continuer", LocalizationManager.Instance.GetString("global_continue"));
            Assert.Equal("Réessayer", GameManager.instance.startupScreenText._startupLoc.GetString("global_retry"));
        }
    }
}

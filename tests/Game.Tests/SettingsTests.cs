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
    // Jobs 60-61: display, audio and language settings, from the settings screens the hub and match menus hold.
    public class SettingsTests : EngineTest
    {

        private static T Make<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent) go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // The overflow settings screen as its prefab holds it: volume sliders, resolution dropdown (its choice handled by the
        // screen), windowed toggle.
        private static HUBOverflowSettingsController OverflowSettings()
        {
            var go = new GameObject("OverflowSettings");
            go.SetActive(false);
            var settings = go.AddComponent<HUBOverflowSettingsController>();
            Set(settings, "_musicSlider", Make<Slider>("Music", settings));
            Set(settings, "_sfxSlider", Make<Slider>("SFX", settings));
            var dropdown = Make<TMP_Dropdown>("Resolutions", settings);
            dropdown.captionText = Make<TextMeshProUGUI>("Caption", dropdown);
            dropdown.captionText.gameObject.AddComponent<LocText>();
            Set(settings, "_resolutionsSelector", dropdown);
            dropdown.onValueChanged.AddListener(settings.OnResolutionDropdownChanged);
            Set(settings, "_fullScreenToggle", Make<Toggle>("Windowed", settings));
            go.SetActive(true);
            return settings;
        }

        // Job 60, with the managers the start initializes: the settings screen lists the resolutions with the stored one
        // shown; a chosen one asks with the popup's cancel and confirm: cancel goes back to the old one, confirm keeps it
        // for the next screen; the music volume set on its slider is kept too, and the music toggle mutes the music (kept
        // in the preferences).
        [Fact]
        public void SettingsScreenChangesResolutionVolumeAndMusicMute()
        {
            Hub();
            var resolution = ResolutionManager.instance;
            var audio = RainierAudio.instance;
            var popup = RainierManager.instance.genericModalPopup.Drawer;

            var settings = OverflowSettings();
            var dropdown = settings.GetComponentInChildren<TMP_Dropdown>();
            Assert.Equal(new[] { "2560 x 1440", "1920 x 1080", "1600 x 900", "1366 x 768", "1280 x 720" }, dropdown.options.ConvertAll(o => o.text));
            int stored = resolution.selectedResolution;
            Assert.Equal(stored, dropdown.value);
            Assert.Equal(resolution.supportedResolutions[stored].ToString(), dropdown.captionText.text);

            foreach (int answer in new[] { 0, 1 })
            {
                dropdown.value = 3;
                Engine.RunFrames(20);
                Assert.True(popup.IsOpen);
                Assert.Equal(new[] { "global_cancel", "Global_Confirm" }, popup.BottomButtons.ConvertAll(b => b.gameObject.activeInHierarchy ? b.GetComponentInChildren<TMP_Text>().text : null));
                popup.BottomButtons[answer].onClick.Invoke();
                Engine.RunFrames(20);
                Assert.True(popup.IsClosed);
                Assert.Equal(answer == 0 ? stored : 3, resolution.selectedResolution);
                Assert.Equal(resolution.selectedResolution, dropdown.value);
            }
            settings.SetMusicVolume(0.35f);
            Object.Destroy(settings.gameObject);
            Engine.Step();
            var reopened = OverflowSettings();
            Assert.Equal(0.35f, reopened.GetComponentsInChildren<Slider>()[0].value, 3);
            Assert.Equal(3, reopened.GetComponentInChildren<TMP_Dropdown>().value);

            var toggleGo = new GameObject("MuteMusic");
            var toggle = toggleGo.AddComponent<Toggle>();
            toggle.isOn = false;
            var mute = toggleGo.AddComponent<MuteMusicToggleActions>();
            toggle.onValueChanged.AddListener(_ => mute.MuteMusic());
            Assert.True(toggle.isOn);
            toggle.isOn = false;
            Assert.True(audio.manager.GetMusicMute());
            Assert.Equal(1, PlayerPrefs.GetInt(RainierAudio.IS_MUSIC_MUTED_KEY));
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

        // Job 61: the language list disables the current language's button; picking another asks first (cancel keeps
        // the language), confirming saves the new language and restarts the game.
        [Fact]
        public void PickedLanguageIsConfirmedThenSavedAndTheGameRestarts()
        {
            Hub();
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            var group = new GameObject("Languages").AddComponent<LanguageSelectionGroup>();
            var buttons = new Dictionary<string, LanguageSelectionButton>();
            foreach (string tag in new[] { "en", "fr" })
            {
                var button = buttons[tag] = Make<LanguageSelectionButton>(tag, group);
                Set(button, "_localeTag", tag);
                Set(button, "_selectedHighlight", button.gameObject.AddComponent<CanvasGroup>());
            }
            Engine.Step();
            Assert.False(buttons["en"].enabled);
            Assert.Null(buttons["en"].onClickedListener);

            buttons["fr"].OnClickedButton();
            Engine.RunFrames(10, 0.1f);
            Assert.True(popup.IsOpen);
            Assert.Equal("Play in fr?", popup.GetComponentInChildren<SimpleMessageModalOption>().GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(new[] { "global_cancel", "Global_Confirm" }, popup.BottomButtons.ConvertAll(b => b.gameObject.activeInHierarchy ? b.GetComponentInChildren<TMP_Text>().text : null));
            popup.BottomButtons[0].onClick.Invoke();
            Engine.RunFrames(10, 0.1f);
            Assert.True(popup.IsClosed);
            Assert.Equal("en", LocalizationManager.Instance.localizationSettings.GetLanguageTag());

            buttons["fr"].OnClickedButton();
            Engine.RunFrames(10, 0.1f);
            popup.BottomButtons[1].onClick.Invoke();
            Engine.Step();
            Assert.Equal("fr", LocalizationManager.Instance.localizationSettings.GetLanguageTag());
            Assert.Equal(GameManager.RestartSceneName, SceneManager.GetActiveScene().name);
        }
    }
}

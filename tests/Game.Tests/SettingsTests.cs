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

        private static void Initialize(ManagerBase manager)
        {
            manager.StartCoroutine(manager.InitializeManager());
            Assert.True(Engine.RunUntil(() => manager.isInitialized, 10));
        }

        // The overflow settings screen as its prefab holds it: volume sliders, resolution dropdown, windowed toggle.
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
            Set(settings, "_fullScreenToggle", Make<Toggle>("Windowed", settings));
            go.SetActive(true);
            return settings;
        }

        // Job 60: the resolution manager and audio manager initialize; the settings screen lists the resolutions with the
        // stored one shown, a chosen one is stored, the music volume set on its slider is kept for the next screen, and the
        // music toggle mutes the music (kept in the preferences).
        [Fact]
        public void SettingsScreenChangesResolutionVolumeAndMusicMute()
        {
            var resolution = new GameObject("ResolutionManager").AddComponent<ResolutionManager>();
            var audioGo = new GameObject("RainierAudio");
            audioGo.SetActive(false);
            var audio = audioGo.AddComponent<RainierAudio>();
            audio.knownBanks = new string[0];
            audioGo.SetActive(true);
            Initialize(resolution);
            Initialize(audio);

            var settings = OverflowSettings();
            var dropdown = settings.GetComponentInChildren<TMP_Dropdown>();
            Assert.Equal(new[] { "2560 x 1440", "1920 x 1080", "1600 x 900", "1366 x 768", "1280 x 720" }, dropdown.options.ConvertAll(o => o.text));
            Assert.Equal(resolution.selectedResolution, dropdown.value);
            Assert.Equal(resolution.supportedResolutions[resolution.selectedResolution].ToString(), dropdown.captionText.text);

            settings.OnResolutionDropdownChanged(3);
            Assert.Equal(3, resolution.selectedResolution);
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

        // The hub's generic modal popup as its prefab holds it: a ModalPopup with cancel and confirm buttons, and the
        // builder with the message option prefab.
        private static ModalElementContainer ModalPopupScene()
        {
            var canvas = Make<Canvas>("Canvas");
            var root = new GameObject("ModalPopup", typeof(RectTransform));
            root.SetActive(false);
            root.transform.SetParent(canvas.transform, false);
            var popup = root.AddComponent<ModalPopup>();
            var scroller = Make<ScrollRect>("Scroll", popup);
            scroller.content = Make<RectTransform>("Content", scroller);
            var buttons = new List<Button> { Make<Button>("Cancel", popup), Make<Button>("Confirm", popup) };
            var aux = Make<AuxiliaryButton>("Aux", popup);
            Set(aux, "activeSetter", aux.gameObject.AddComponent<AnimatedSetActive>());
            foreach (var (field, value) in new (string, object)[]
            {
                ("layoutGroup", scroller.content.gameObject.AddComponent<VerticalLayoutGroup>()), ("controlledRect", Make<RectTransform>("Window", popup)),
                ("scroller", scroller), ("backgroundBlocker", Make<Image>("Blocker", popup)), ("backgroundBlockerButton", Make<Button>("BlockerButton", popup)),
                ("bottomButtonContainer", Make<RectTransform>("Bottom", popup)), ("bottomButtons", buttons),
                ("bottomButtonLabels", buttons.ConvertAll(b => Make<TextMeshProUGUI>("Label", b).gameObject.AddComponent<LocText>())),
                ("PortraitButtonContainer", new GameObject("Portrait")), ("portraitButton", Make<Button>("PortraitButton", popup)),
                ("auxButton", aux), ("header", Make<RectTransform>("Header", popup)), ("titleText", Make<TextMeshProUGUI>("Title", popup).gameObject.AddComponent<LocText>()),
                ("activeSetter", Make<AnimatedSetActive>("Active", popup)), ("windowCanvasGroup", Make<CanvasGroup>("Window", popup)),
                ("backgroundCanvasGroup", Make<CanvasGroup>("Background", popup)), ("fancyHeader", Make<FancyHeader>("FancyHeader", popup)),
                ("fancyHorizontalTrim", new GameObject("Trim"))
            }) Set(popup, field, value);
            root.SetActive(true);

            var message = Make<SimpleMessageModalOption>("MessageOption");
            Set(message, "messageDisplay", Make<TextMeshProUGUI>("Message", message).gameObject.AddComponent<LocText>());
            var prefabs = new ModalDrawerOption[37];
            prefabs[(int)ModalDrawerEntryType.StandardMessage] = message;
            var builder = Make<ModalDrawerBuilder>("ModalBuilder", canvas);
            Set(builder, "optionPrefabs", prefabs);
            Set(builder, "temporaryParent", Make<RectTransform>("Pool", canvas));
            Set(builder, "drawer", popup);
            new GameObject("Rainier").AddComponent<RainierManager>().genericModalPopup = builder;
            return popup;
        }

        // Job 61: the language list disables the current language's button; picking another asks first (cancel keeps
        // the language), confirming saves the new language and restarts the game.
        [Fact]
        public void PickedLanguageIsConfirmedThenSavedAndTheGameRestarts()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["startup_language_confirm"] = "Switch to {0}?", ["fr"] = "French" });
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            var popup = ModalPopupScene();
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
            Assert.Equal("Switch to French?", popup.GetComponentInChildren<SimpleMessageModalOption>().GetComponentInChildren<TMP_Text>().text);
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

using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Jobs 60-61: display settings and language choice. The settings controllers and ResolutionManager are not in
    // the build yet; these drive the start-up resolution and the language buttons.
    public class SettingsTests : EngineTest
    {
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

        [Fact]
        public void LanguageButtonReportsItsClickAndHighlightsOnlyForItsTag()
        {
            var go = new GameObject("fr-FR");
            var button = go.AddComponent<LanguageSelectionButton>();
            var highlight = go.AddComponent<CanvasGroup>();
            typeof(LanguageSelectionButton).GetField("_localeTag", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, "fr-FR");
            typeof(LanguageSelectionButton).GetField("_selectedHighlight", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, highlight);
            var clicked = new List<string>();
            button.onClickedListener = b => clicked.Add(b.localeLabel);

            button.OnClickedButton();
            Assert.Equal(new[] { "fr-FR" }, clicked);
            button.SetHighlightWithLocaleTag("fr-FR");
            Assert.Equal(1f, highlight.alpha);
            button.SetHighlightWithLocaleTag("en-US");
            Assert.Equal(0f, highlight.alpha);

            Object.DestroyImmediate(go);
            button.OnClickedButton();
            Assert.Single(clicked);
        }
    }
}

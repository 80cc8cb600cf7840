using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LANNOLIX.Localization;
using LANNOLIX.UI.News;
using StandInServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class NewsTests : EngineTest
    {
        private static T Part<T>(string name, Component parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static LocText Label(string name, Component parent) => Part<TextMeshProUGUI>(name, parent).gameObject.AddComponent<LocText>();

        // Job 22: NewsDataManager loads the news document and asks the user service whether it was read; the hub's news
        // overlay opens once navigation is idle with the page's header, entries and banner (close only on the last page),
        // and CloseClicked marks the news read on the server so it does not open again.
        [Fact]
        public void NewsOverlayShowsUnreadNewsAndClosingMarksItReadOnTheServer()
        {
            // The shipped news document: one page (NewsDataManager's fetch is time-gated across the process, so a test
            // cannot swap in its own document).
            var server = LocalServer.Instance;
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
                { ["news_header_1"] = "What's new", ["news_title_1"] = "Season 2", ["news_body_1"] = "New cards" });
            new RainierClientSDK.ClientHandler();
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            Start(config.AddComponent<ConfigManager>());
            Start(new GameObject("News").AddComponent<NewsDataManager>());
            Assert.False(NewsDataManager.IsRead);

            new GameObject("Rainier").AddComponent<RainierManager>();
            var menu = new GameObject("MainMenu").AddComponent<MainMenuController>();
            menu.enabled = false;
            menu.navigation = new GameObject("Navigation").AddComponent<MainMenuNavigation_P>();
            var holder = new GameObject("Holder").AddComponent<MainMenuNavigationScreenHolder>();
            Set(menu.navigation, "screenHolderB", holder);
            menu.topController = new GameObject("TopBar").AddComponent<HUBTopController_L>();
            var overlays = menu.overlays = new GameObject("Overlays").AddComponent<OverlayManager>();

            var go = new GameObject("News", typeof(RectTransform));
            go.SetActive(false);
            var news = go.AddComponent<NewsOverlay>();
            var page = Part<NewsPage>("Page", news);
            var content = Part<RectTransform>("Content", page);
            var entry = Part<TitleBodyModalOption>("TitleBody", page);
            var titleGroup = Part<RectTransform>("TitleGroup", entry);
            Set(entry, "headerGroup", titleGroup);
            Set(entry, "babyHeaderLoc", Label("Title", titleGroup));
            Set(entry, "bodyLoc", Label("Body", entry));
            entry.gameObject.SetActive(false);
            var map = new ModalDrawerOptionMap { [ModalDrawerEntryType.TitleBody] = entry, [ModalDrawerEntryType.DeckGrid] = Part<ModalDrawerOption>("DeckGrid", page) };
            Set(page, "newsOptionPrefabs", map);
            Set(page, "pageContentParent", content);
            var pip = Part<Toggle>("Pip", news);
            pip.gameObject.SetActive(false);
            foreach (var (field, value) in new (string, object)[]
            {
                ("newsPage", page), ("bannerArtImageLoader", Part<ThumbnailAssetBundleLoader>("Banner", news)), ("headerLoc", Label("Header", news)),
                ("prevButton", Part<Button>("Prev", news)), ("nextButton", Part<Button>("Next", news)), ("closeButton", Part<Button>("Close", news)),
                ("pipParent", Part<ToggleGroup>("Pips", news)), ("pipPrefab", pip)
            }) Set(news, field, value);
            go.SetActive(true);
            Engine.Step();

            holder.inTransition = true;
            news.CheckForUnreadNews();
            Engine.RunFrames(5);
            Assert.Null(overlays.currentOverlay);
            holder.inTransition = false;
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == news, 10));
            Engine.RunFrames(2);
            string Shown(string name) => content.GetComponentsInChildren<TMP_Text>().Where(t => t.name == name).Select(t => t.text).SingleOrDefault();
            bool Showing(string name) => news.GetComponentsInChildren<Button>().Any(b => b.name == name);
            Assert.Equal("What's new", news.GetComponentsInChildren<TMP_Text>().Single(t => t.name == "Header").text);
            Assert.Equal(("Season 2", "New cards"), (Shown("Title"), Shown("Body")));
            Assert.Equal((false, false, true), (Showing("Prev"), Showing("Next"), Showing("Close")));
            Assert.Equal(1, news.transform.Find("Pips").childCount);
            Assert.False(menu.topController.gameObject.activeSelf);
            Assert.Equal("news_banner_1-t", news.GetComponentInChildren<ThumbnailAssetBundleLoader>().LoadedBundleName);
            Assert.Empty(server.ReadNews);

            news.CloseClicked();
            Assert.True(NewsDataManager.IsRead);
            Assert.Equal(new[] { "news_1" }, server.ReadNews);
            Assert.Null(overlays.currentOverlay);
            Assert.True(menu.topController.gameObject.activeSelf);
            news.CheckForUnreadNews();
            Engine.RunFrames(5);
            Assert.Null(overlays.currentOverlay);
        }

        private static void Start(ManagerBase manager)
        {
            manager.StartCoroutine(manager.InitializeManager());
            Assert.True(Engine.RunUntil(() => manager.isInitialized, 3000), manager.GetType().Name);
        }

        [Fact]
        public void PlayerPrefsStoreKeepsEachIdOnceAcrossRestarts()
        {
            IReadNewsData store = ReadNewsDataManagerFactory.Create(PlayerSaveDataMethod.PlayerPrefs);
            Assert.Empty(store.GetReadNewsAsync(null).Result);

            Assert.True(store.SetNewsItemReadAsync("a", null).Result);
            Assert.True(store.SetNewsItemReadAsync("b", null).Result);
            Assert.True(store.SetNewsItemReadAsync("a", null).Result);

            Engine.Reset();
            IReadNewsData reopened = ReadNewsDataManagerFactory.Create(PlayerSaveDataMethod.PlayerPrefs);
            Assert.Equal(new[] { "a", "b" }, reopened.GetReadNewsAsync(null).Result.OrderBy(x => x));
            Assert.True(reopened.IsNewsReadAsync("b", null).Result);
            Assert.False(reopened.IsNewsReadAsync("c", null).Result);
        }
    }
}

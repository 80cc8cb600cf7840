using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LANNOLIX.UI.News;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config;
using StandInServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class NewsTests : EngineTest
    {
        // From the hub of a returning player whose server holds two pages of news, unread: the hub's season check
        // opens the news overlay with the first page's header and title; next pages on (close only on the last page),
        // previous back (neither shows where there is no page to go to); close marks the news read on the server.
        [Fact]
        public void NewsOverlayPagesWithItsButtonsAndClosingMarksItReadOnTheServer()
        {
            // Shipped server config is copied into a writable folder so the news document can be
            // added beside it.
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            // Newtonsoft's parser accepts these single-quoted strings and unquoted keys.
            string Page(int n) => $"{{ headerLocId: 'news_header_{n}', entriesInPage: [ {{ NewsContentType: 'TitleBody', titleLocId: 'news_title_{n}', bodyLocId: 'news_body_{n}', bannerAsset: 'news_banner_{n}' }} ] }}";
            // news_id, not any page id, is what closing records as read.
            File.WriteAllText(Path.Combine(folder, "news_0.0.json"), new JObject { ["id"] = "news_0.0", ["values"] = new JArray(new JObject { ["keyName"] = "news",
                ["content"] = JToken.Parse($"{{ news_id: 'news_2', overflow_banner_id: 'news_banner_1', overflow_label_id: 'news_label_1', news_pages: [ {Page(1)}, {Page(2)} ] }}") }) }.ToString());
            var server = LocalServer.Instance;
            server.ConfigLoader = new LocalConfigLoader(folder, false);
            var menu = SceneBuilding.Hub();
            var (overlays, news) = (menu.overlays, menu.overlays.newsOverlay);
            Assert.False(NewsDataManager.IsRead);
            // The hub's season check (SeasonEndRewardsSetter) opens the unread news for the returning player.
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == news, 3000));
            Engine.RunFrames(2);
            string Shown(string name) => news.GetComponentsInChildren<TMP_Text>().Where(t => t.name == name).Select(t => t.text).SingleOrDefault();
            Button Button(string name) => news.GetComponentsInChildren<Button>(true).Single(b => b.name == name);
            // The first page's ids show as localized text; the second page's ids show unchanged
            // further down.
            Assert.Equal(("News", "Welcome", "Thanks for playing."), (Shown("headerLoc"), Shown("babyHeaderLoc"), Shown("bodyLoc")));
            // On the first page only next shows: there is no previous page, and close waits for
            // the last page.
            Assert.Equal((false, true, false), (Button("prevButton").gameObject.activeSelf, Button("nextButton").gameObject.activeSelf, Button("closeButton").gameObject.activeSelf));
            // The top bar stays hidden while the overlay is open and returns on close.
            Assert.False(menu.topController.gameObject.activeSelf);

            SceneBuilding.Click(Button("nextButton"));
            Assert.Equal(("news_header_2", "news_title_2"), (Shown("headerLoc"), Shown("babyHeaderLoc")));
            SceneBuilding.Click(Button("prevButton"));
            Assert.Equal("Welcome", Shown("babyHeaderLoc"));
            SceneBuilding.Click(Button("nextButton"));
            // Reaching the last page sends nothing; only close marks the news read.
            Assert.Empty(server.ReadNews);
            SceneBuilding.Click(Button("closeButton"));
            Assert.True(NewsDataManager.IsRead);
            Assert.Equal(new[] { "news_2" }, server.ReadNews);
            Assert.Null(overlays.currentOverlay);
            Assert.True(menu.topController.gameObject.activeSelf);
        }

        [Fact]
        public void PlayerPrefsStoreKeepsEachIdOnceAcrossRestarts()
        {
            IReadNewsData store = ReadNewsDataManagerFactory.Create(PlayerSaveDataMethod.PlayerPrefs);
            Assert.Empty(store.GetReadNewsAsync(null).Result);

            Assert.True(store.SetNewsItemReadAsync("a", null).Result);
            Assert.True(store.SetNewsItemReadAsync("b", null).Result);
            // Marking an id again still succeeds but stores it once.
            Assert.True(store.SetNewsItemReadAsync("a", null).Result);

            // After the engine reset a new store must read the ids back from PlayerPrefs.
            Engine.Reset();
            IReadNewsData reopened = ReadNewsDataManagerFactory.Create(PlayerSaveDataMethod.PlayerPrefs);
            Assert.Equal(new[] { "a", "b" }, reopened.GetReadNewsAsync(null).Result.OrderBy(x => x));
            Assert.True(reopened.IsNewsReadAsync("b", null).Result);
            Assert.False(reopened.IsNewsReadAsync("c", null).Result);
        }
    }
}

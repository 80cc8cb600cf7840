using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LANNOLIX.UI.News;
using StandInServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class NewsTests : EngineTest
    {
        // Job 22, in the hub the start reaches (NewsDataManager loaded the shipped news document, one page, and asked the
        // user service whether it was read; the news page set up its entry pools): the news overlay opens with the
        // page's header, entries and banner (close only on the last page), and CloseClicked marks the news read on the
        // server so it does not open again.
        [Fact]
        public void NewsOverlayShowsUnreadNewsAndClosingMarksItReadOnTheServer()
        {
            var server = LocalServer.Instance;
            var menu = SceneBuilding.Hub();
            var (overlays, news) = (menu.overlays, menu.overlays.newsOverlay);
            Assert.False(NewsDataManager.IsRead);
            // The hub's season check (SeasonEndRewardsSetter) opens the unread news for the returning player.
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == news, 10));
            Engine.RunFrames(2);
            var content = (RectTransform)typeof(NewsPage).GetField("pageContentParent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(news.GetComponentInChildren<NewsPage>());
            // The shown entries (the pool keeps its spare ones inactive) and their texts.
            string Shown(string name) => content.GetComponentsInChildren<ModalDrawerOption>().SelectMany(o => o.GetComponentsInChildren<TMP_Text>(true)).Where(t => t.name == name).Select(t => t.text).SingleOrDefault();
            bool Showing(string name) => news.GetComponentsInChildren<Button>().Any(b => b.name == name);
            Assert.Equal("News", news.GetComponentsInChildren<TMP_Text>().Single(t => t.name == "headerLoc").text);
            Assert.Equal(("Welcome", "Thanks for playing."), (Shown("babyHeaderLoc"), Shown("bodyLoc")));
            Assert.Equal((false, false, true), (Showing("prevButton"), Showing("nextButton"), Showing("closeButton")));
            Assert.Equal(1, news.transform.Find("pipParent").childCount);
            Assert.False(menu.topController.gameObject.activeSelf);
            Assert.Equal("news_banner_1-t", news.transform.Find("bannerArtImageLoader").GetComponent<ThumbnailAssetBundleLoader>().LoadedBundleName);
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

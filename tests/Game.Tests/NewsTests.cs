using System.Linq;
using LANNOLIX.UI.News;
using StandInServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NewsTests : EngineTest
    {
        // Job 22, at the read-news store NewsDataManager creates (NewsOverlay and NewsDataManager are not in the build):
        // closing a news page marks it read on the user service, and the read state is answered from there.
        [Fact]
        public void ReadNewsIsStoredOnTheUserService()
        {
            IReadNewsData store = ReadNewsDataManagerFactory.Create(PlayerSaveDataMethod.UserService);

            Assert.True(store.SetNewsItemReadAsync("news-1", e => Assert.Fail(e.ToString())).Result);

            Assert.Contains("news-1", LocalServer.Instance.ReadNews);
            Assert.True(store.IsNewsReadAsync("news-1", null).Result);
            Assert.False(store.IsNewsReadAsync("news-2", null).Result);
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

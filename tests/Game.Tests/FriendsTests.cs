using System.Reflection;
using _Rainier.Scripts.Utils.ReferenceProvider;
using LANNOLIX.Localization;
using LANNOLIX.UI.Screens.FriendsScreen;
using RainierClientSDK.source.Friend;
using StandInServer;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 40, at the online-count view the friends tab shows, fed by the server's friend service through a reference
    // provider. Not yet moved up to FriendsHUBScreenController: its Awake dereferences its scene wiring (scroller with
    // row and button-cell prefabs, confirm and send-match overlays, reference providers holding the modal drawer and
    // services, loading tween) that a test has yet to build.
    public class FriendsTests : EngineTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        [Fact]
        public void OnlineCountViewShowsHowManyFriendsAreOnlineAndHidesAtZero()
        {
            var friends = LocalServer.Instance.Friends;
            friends.ReceiveRequest("misty", "Misty");
            friends.ReceiveRequest("brock", "Brock");
            Assert.True(Friend.helper.AcceptFriendRequestAsync("misty", null).Result);
            Assert.True(Friend.helper.AcceptFriendRequestAsync("brock", null).Result);

            var provider = new GameObject("Services").AddComponent<ComponentReferenceProvider>();
            provider.RegisterReference<IFriendService>(Friend.helper);
            var go = new GameObject("FriendCount");
            go.SetActive(false);
            var text = go.AddComponent<TextMeshProUGUI>();
            var group = go.AddComponent<CanvasGroup>();
            var view = go.AddComponent<FriendOnlineCountView>();
            Set(view, "serviceReferenceProvider", provider);
            Set(view, "friendCountText", go.AddComponent<LocText>());
            Set(view, "friendViewGroup", group);
            go.SetActive(true);
            Engine.Step();
            Assert.Equal("0", text.text);
            Assert.Equal(0f, group.alpha);

            friends.Friends["misty"].online = true;
            friends.Friends["brock"].online = true;
            Engine.RunFrames(70);
            Assert.Equal("2", text.text);
            Assert.Equal(1f, group.alpha);

            friends.Friends["brock"].online = false;
            Engine.RunFrames(70);
            Assert.Equal("1", text.text);
        }
    }
}

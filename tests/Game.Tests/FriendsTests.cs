using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _Rainier.Scripts.Utils.ReferenceProvider;
using _Rainier.Scripts.Utils.Tweening;
using EnhancedUI.EnhancedScroller;
using LANNOLIX.Localization;
using LANNOLIX.UI.PlaySubGroups;
using LANNOLIX.UI.Screens.FriendsScreen;
using RainierClientSDK.source.Friend;
using SharedLogicUtils.Config;
using StandInServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class FriendsTests : EngineTest
    {

        // The friends tab as the scene holds it (landscape options overlay); returns the controller and its scroller.
        private static (FriendsHUBScreenController, EnhancedScroller) FriendsScreen(ComponentReferenceProvider services)
        {
            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var button = Make<FriendButtonEnhancedCellView>("FriendButton", prefabs);
            button.CanvasGroup = button.gameObject.AddComponent<CanvasGroup>();
            foreach (var field in new[] { "friendNameLoc", "subtext", "rankNumberLocText", "offlineText" }) Set(button, field, Text(field, button.transform));
            foreach (var field in new[] { "leagueBorderImage", "rankIconImage" }) Set(button, field, Make<RawImage>(field, button.transform));
            foreach (var field in new[] { "onlineImages", "offlineImages", "battleImages", "requestImages" }) Set(button, field, new[] { Make<Image>(field, button.transform) });
            Set(button, "friendRequestOverlay", new GameObject("RequestOverlay"));
            var row = Make<FriendButtonRowCellView>("Row", prefabs);
            Set(row, "entries", 1);
            Set(row, "buttonPrefab", button.gameObject);

            var go = new GameObject("Friends", typeof(RectTransform));
            go.SetActive(false);
            var screen = go.AddComponent<FriendsHUBScreenController>();
            var scroller = Make<EnhancedScroller>("Scroller", go.transform);
            Set(screen, "_scroller", scroller);
            Set(screen, "friendButtonPrefab", row);
            Set(screen, "loadingTween", Make<TweenComponent>("Loading", go.transform));
            Set(screen, "confirmOverlay", Make<ConfirmOverlay>("Confirm", go.transform));
            Set(screen, "sendJoinMatchOverlay", Make<SendJoinMatchOverlayScreenGroup>("SendMatch", go.transform));
            Set(screen, "friendOptionsOverlay", Make<FriendOptionsOverlayScreenGroup>("Options", go.transform));
            Set(screen, "noFriendsMessage", new GameObject("NoFriends"));
            Set(screen, "componentReferenceProvider", Make<ComponentReferenceProvider>("Components", go.transform));
            Set(screen, "serviceReferenceProvider", services);
            Set(screen, "usePopupOptions", true);
            go.SetActive(true);
            return (screen, scroller);
        }

        // Job 40: the friends tab lists the server's friends (incoming requests, then online, then offline, by name), and
        // adding a player by name sends the request to the server; an existing friend's name is refused.
        [Fact]
        public void FriendsTabListsServerFriendsAndAddingByNameSendsARequest()
        {
            var friends = LocalServer.Instance.Friends;
            foreach (var (id, name) in new[] { ("misty", "Misty"), ("gary", "Gary") })
            {
                friends.ReceiveRequest(id, name);
                Assert.True(Friend.helper.AcceptFriendRequestAsync(id, null).Result);
            }
            var gary = friends.Friends["gary"];
            gary.online = true;
            friends.Friends["gary"] = gary;
            friends.ReceiveRequest("brock", "Brock");
            var services = new GameObject("Services").AddComponent<ComponentReferenceProvider>();
            services.RegisterReference<IFriendService>(Friend.helper);
            services.RegisterReference<IConfigLoader>(LocalServer.Instance.ConfigLoader);

            var (screen, scroller) = FriendsScreen(services);
            screen.Initialize();
            Engine.RunFrames(5);

            var names = Enumerable.Range(0, scroller.ActiveCellViews.Count)
                .Select(i => scroller.ActiveCellViews[i].GetComponentInChildren<FriendButtonEnhancedCellView>())
                .Select(b => b.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "friendNameLoc").text);
            Assert.Equal(new[] { "Brock", "Gary", "Misty" }, names.ToArray());

            var overlay = Make<AddFriendOverlayScreenGroup>("AddFriend", null);
            var input = Make<TMP_InputField>("Name", overlay.transform);
            Set(overlay, "_inputField", input);
            Set(overlay, "sendRequestButton", Make<Button>("Send", overlay.transform));
            Set(overlay, "serviceReferenceProvider", services);
            var results = new List<string>();
            overlay.OnAddFriendSuccess.AddListener(results.Add);
            overlay.OnAddFriendFail.AddListener(results.Add);
            Engine.Step();

            input.text = "Erika";
            overlay.AddFriend();
            input.text = "misty";
            overlay.AddFriend();
            Assert.Equal(new[] { "friend_add_friend_success", "friend_add_friend_already_friends" }, results);
            Assert.Equal(FriendRequestType.OUTBOUND, Assert.Single(friends.Requests.Values, r => r.screenName == "Erika").requestType);
            Assert.Equal(2, friends.Requests.Count);
        }
    }
}

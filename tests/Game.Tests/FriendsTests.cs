using System.Collections.Generic;
using System.Linq;
using LANNOLIX.UI.Screens.FriendsScreen;
using RainierClientSDK.source.Friend;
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
        // Job 40, from the hub of a returning player with two friends and a pending request on the server, by clicks: the
        // social screen opened, the friends tab lists the request, then the online friend, then the offline one; its add
        // button opens the add-friend overlay, where an existing friend's name is refused and another name is sent to the
        // server as a request.
        [Fact]
        public void FriendsTabListsServerFriendsAndAddingByNameSendsARequest()
        {
            var server = LocalServer.Instance;
            server.ReadNews.Add("news_1");
            foreach (var (id, name) in new[] { ("misty", "Misty"), ("gary", "Gary") }) server.Friends.Friends[id] = FriendStore.NewInfo(id, name, FriendRequestType.NONE);
            var gary = server.Friends.Friends["gary"];
            gary.online = true;
            server.Friends.Friends["gary"] = gary;
            server.Friends.ReceiveRequest("brock", "Brock");
            var hub = Hub();
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + stack); };
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == hub.profileScreenController).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.profileScreenController && !hub.navBusy, 60));

            var friends = hub.friendsScreenController;
            var names = friends.GetComponentsInChildren<FriendButtonEnhancedCellView>().Where(c => c.CanvasGroup.alpha > 0)
                .Select(c => c.GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.name == "friendNameLoc").text);
            Assert.Equal(new[] { "Brock", "Gary", "Misty" }, names);

            Click(friends.GetComponentsInChildren<Button>().Single(b => b.name == "AddFriendButton"));
            var overlay = Object.FindObjectOfType<AddFriendOverlayScreenGroup>();
            Assert.True(overlay.isActiveAndEnabled);
            var results = new List<string>();
            overlay.OnAddFriendSuccess.AddListener(results.Add);
            overlay.OnAddFriendFail.AddListener(results.Add);
            var input = overlay.GetComponentInChildren<TMP_InputField>();
            var send = overlay.GetComponentsInChildren<Button>().Single(b => b.name == "Send");
            input.text = "misty";
            Click(send);
            input.text = "Erika";
            Click(send);
            Engine.RunFrames(10);
            Assert.Equal(new[] { "friend_add_friend_already_friends", "friend_add_friend_success" }, results);
            Assert.Equal(FriendRequestType.OUTBOUND, Assert.Single(server.Friends.Requests.Values, r => r.screenName == "Erika").requestType);
            Assert.Equal(2, server.Friends.Requests.Count);
            Assert.Empty(errors);
        }
    }
}

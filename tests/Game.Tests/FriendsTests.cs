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
        // From the hub of a returning player with two friends and a pending request on the server, by clicks: the
        // social screen opened, the friends tab lists the request, then the online friend, then the offline one; its add
        // button opens the add-friend overlay (hidden until then), where each typed name's answer shows while its clip plays,
        // then the name can be typed again: an existing friend's name is refused, a name the server knows no player by is
        // refused by the server, and a known player's name is sent as a request, after which the overlay closes.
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
            server.Friends.Players["erika"] = "Erika";
            var hub = Hub();
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + stack); };
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == hub.profileScreenController).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.profileScreenController && !hub.navBusy, 60));

            var friends = hub.friendsScreenController;
            var names = friends.GetComponentsInChildren<FriendButtonEnhancedCellView>().Where(c => c.CanvasGroup.alpha > 0)
                .Select(c => c.GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.name == "friendNameLoc").text);
            Assert.Equal(new[] { "Brock", "Gary", "Misty" }, names);

            var overlay = Object.FindObjectOfType<AddFriendOverlayScreenGroup>(true);
            Assert.False(overlay.gameObject.activeInHierarchy);
            var input = overlay.GetComponentInChildren<TMP_InputField>(true);
            var answer = overlay.transform.Find("Answer").GetComponent<TMP_Text>();
            foreach (var (typed, answered) in new[] { ("erika", "friend_add_friend_success"), ("Nobody", "friend_add_friend_fail"), ("misty", "friend_add_friend_already_friends") })
            {
                if (!overlay.gameObject.activeSelf) Click(friends.GetComponentsInChildren<Button>().Single(b => b.name == "AddFriendButton"));
                Assert.True(overlay.isActiveAndEnabled && input.interactable);
                Type(input, typed);
                Click(overlay.GetComponentsInChildren<Button>().Single(b => b.name == "Send"));
                Engine.RunFrames(10);
                Assert.Equal(answered, answer.text);
                Assert.False(input.interactable);
                Engine.RunFrames(60);
                Assert.Equal(typed == "erika", !overlay.gameObject.activeSelf && OverlayManager.instance.currentOverlay == null);
            }
            Assert.True(input.interactable);
            Click(overlay.GetComponentsInChildren<Button>().Single(b => b.name == "Close"));
            Assert.True(Engine.RunUntil(() => !overlay.gameObject.activeSelf && OverlayManager.instance.currentOverlay == null, 60));
            Assert.Equal(FriendRequestType.OUTBOUND, Assert.Single(server.Friends.Requests.Values, r => r.screenName == "Erika").requestType);
            Assert.Equal(2, server.Friends.Requests.Count);
            Assert.Empty(errors);
        }
    }
}

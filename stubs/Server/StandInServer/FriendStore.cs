// Stand-in for the game server: the player's friends, friend requests and blocked players.
using System.Collections.Generic;
using RainierClientSDK.source.Friend;
using SharedLogicUtils.source.Services.Query.Contexts;

namespace StandInServer
{
    public class FriendStore
    {
        public readonly Dictionary<string, FriendInfo> Friends = new Dictionary<string, FriendInfo>();
        public readonly Dictionary<string, FriendInfo> Requests = new Dictionary<string, FriendInfo>();
        public readonly Dictionary<string, FriendInfo> Blocked = new Dictionary<string, FriendInfo>();
        // The other players' accounts the server knows, by account id with their screen names (none on this machine but those
        // a test adds): a friend request names one of them.
        public readonly Dictionary<string, string> Players = new Dictionary<string, string>();
        public string AuthToken;

        public static FriendInfo NewInfo(string accountId, string screenName, FriendRequestType requestType)
        {
            return new FriendInfo
            {
                id = accountId,
                screenName = screenName,
                requestType = requestType,
                signedAccountId = new SignedAccountId { accountId = accountId }
            };
        }

        // Another player asks to be friends (there are no other players on this machine; tests call this).
        public void ReceiveRequest(string accountId, string screenName)
        {
            Requests[accountId] = NewInfo(accountId, screenName, FriendRequestType.INBOUND);
        }
    }
}

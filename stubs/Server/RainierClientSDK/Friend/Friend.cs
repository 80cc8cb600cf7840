// Stand-in for the game server's client SDK: the friends service (friends, requests, online state) kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Platform.Sdk.Models.Matchmaking;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.Services.Query.Contexts;
using StandInServer;

namespace RainierClientSDK.source.Friend
{
    public enum FriendRequestType
    {
        NONE,
        INBOUND,
        Incoming = INBOUND,
        REQUEST = INBOUND,
        OUTBOUND
    }

    public struct FriendInfo
    {
        public string id;
        public string screenName;
        public bool online;
        public FriendRequestType requestType;
        public SignedAccountId signedAccountId;
        public DirectMatchInvitation challengeRequest;
        public Dictionary<string, string> profileInfo;
    }

    public interface IFriendService
    {
        ReadOnlyDictionary<string, FriendInfo> friends { get; }
        ReadOnlyDictionary<string, FriendInfo> requests { get; }
        ReadOnlyDictionary<string, FriendInfo> blockedFriends { get; }
        Task<bool> BlockFriendRequestAsync(string accountId, Action<ErrorResponse> onError);
        Task<bool> UnblockUserAsync(string accountId, Action<ErrorResponse> onError);
        Task<ReadOnlyDictionary<string, FriendInfo>> GetBlockedAsync(Action<ErrorResponse> onError);
        Task<ReadOnlyDictionary<string, FriendInfo>> GetAllRequestsAsync(Action<ErrorResponse> onError);
        Task<ReadOnlyDictionary<string, FriendInfo>> GetAllRequestsAsync(List<string> profileKeys, Action<ErrorResponse> onError);
        Task<bool> SendFriendRequestAsync(string accountId, string screenName, Action<ErrorResponse> onError);
        Task<bool> RejectFriendRequestAsync(string accountId, Action<ErrorResponse> onError);
        Task<bool> AcceptFriendRequestAsync(string accountId, Action<ErrorResponse> onError);
        Task<ReadOnlyDictionary<string, FriendInfo>> GetFriendsAsync(List<string> profileKeys, Action<ErrorResponse> onError);
        Task<bool> RemoveFriendAsync(string accountId, Action<ErrorResponse> onError);
        Task<bool> IsFriendOnlineAsync(string accountId, Action<ErrorResponse> onError);
        void SetAuthToken(string token);
    }

    // The friends service over a FriendStore: the shared one of the StandInServer, or a private one.
    public class FriendService : IFriendService
    {
        private readonly Func<FriendStore> store;

        public FriendService() : this(() => LocalServer.Instance.Friends)
        {
        }

        protected FriendService(Func<FriendStore> store)
        {
            this.store = store;
        }

        private static Task<ReadOnlyDictionary<string, FriendInfo>> Snapshot(Dictionary<string, FriendInfo> source)
        {
            return Task.FromResult(new ReadOnlyDictionary<string, FriendInfo>(new Dictionary<string, FriendInfo>(source)));
        }

        public ReadOnlyDictionary<string, FriendInfo> friends => new ReadOnlyDictionary<string, FriendInfo>(store().Friends);
        public ReadOnlyDictionary<string, FriendInfo> requests => new ReadOnlyDictionary<string, FriendInfo>(store().Requests);
        public ReadOnlyDictionary<string, FriendInfo> blockedFriends => new ReadOnlyDictionary<string, FriendInfo>(store().Blocked);

        public Task<bool> BlockFriendRequestAsync(string accountId, Action<ErrorResponse> onError)
        {
            var s = store();
            if (!s.Requests.TryGetValue(accountId, out var info) && !s.Friends.TryGetValue(accountId, out info))
            {
                return Task.FromResult(false);
            }
            s.Requests.Remove(accountId);
            s.Friends.Remove(accountId);
            s.Blocked[accountId] = info;
            return Task.FromResult(true);
        }

        public Task<bool> UnblockUserAsync(string accountId, Action<ErrorResponse> onError) => Task.FromResult(store().Blocked.Remove(accountId));

        public Task<ReadOnlyDictionary<string, FriendInfo>> GetBlockedAsync(Action<ErrorResponse> onError) => Snapshot(store().Blocked);

        public Task<ReadOnlyDictionary<string, FriendInfo>> GetAllRequestsAsync(Action<ErrorResponse> onError) => Snapshot(store().Requests);

        public Task<ReadOnlyDictionary<string, FriendInfo>> GetAllRequestsAsync(List<string> profileKeys, Action<ErrorResponse> onError) => Snapshot(store().Requests);

        public Task<ReadOnlyDictionary<string, FriendInfo>> GetFriendsAsync(List<string> profileKeys, Action<ErrorResponse> onError) => Snapshot(store().Friends);

        public Task<bool> SendFriendRequestAsync(string accountId, string screenName, Action<ErrorResponse> onError)
        {
            if (string.IsNullOrEmpty(screenName) && string.IsNullOrEmpty(accountId))
            {
                return Task.FromResult(false);
            }
            var s = store();
            // A request by screen name goes to the known player of that name (the name's case aside); an unknown one is refused.
            string id = string.IsNullOrEmpty(accountId) ? s.Players.FirstOrDefault(p => string.Equals(p.Value, screenName, StringComparison.OrdinalIgnoreCase)).Key : accountId;
            if (id == null)
            {
                onError?.Invoke(new ErrorResponse(42070, "no player of that name"));
                return Task.FromResult(false);
            }
            if (s.Friends.ContainsKey(id) || s.Requests.ContainsKey(id))
            {
                return Task.FromResult(false);
            }
            s.Requests[id] = FriendStore.NewInfo(id, s.Players.TryGetValue(id, out var name) ? name : screenName ?? id, FriendRequestType.OUTBOUND);
            return Task.FromResult(true);
        }

        public Task<bool> RejectFriendRequestAsync(string accountId, Action<ErrorResponse> onError) => Task.FromResult(store().Requests.Remove(accountId));

        public Task<bool> AcceptFriendRequestAsync(string accountId, Action<ErrorResponse> onError)
        {
            var s = store();
            if (!s.Requests.TryGetValue(accountId, out var info) || info.requestType != FriendRequestType.INBOUND)
            {
                return Task.FromResult(false);
            }
            s.Requests.Remove(accountId);
            info.requestType = FriendRequestType.NONE;
            s.Friends[accountId] = info;
            return Task.FromResult(true);
        }

        public Task<bool> RemoveFriendAsync(string accountId, Action<ErrorResponse> onError) => Task.FromResult(store().Friends.Remove(accountId));

        public Task<bool> IsFriendOnlineAsync(string accountId, Action<ErrorResponse> onError)
        {
            return Task.FromResult(store().Friends.TryGetValue(accountId, out var info) && info.online);
        }

        public void SetAuthToken(string token)
        {
            store().AuthToken = token;
        }
    }

    public static class Friend
    {
        public static FriendService helper { get; } = new FriendService();
    }
}

namespace RainierClientSDK.source.Friend.Implementations
{
    // A friends service over its own empty store, not the StandInServer's.
    public class MockFriendsQuery : FriendService
    {
        public MockFriendsQuery() : this(new FriendStore())
        {
        }

        private MockFriendsQuery(FriendStore own) : base(() => own)
        {
        }
    }
}

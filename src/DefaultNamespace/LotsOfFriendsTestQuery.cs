/*
 * Provides an IFriendService that makes up a large friend list in memory, with no network or
 * authentication involved. Friend data is generated on demand: the friends property and
 * GetFriendsAsync each build a fresh dictionary keyed by newly generated GUID strings, with screen
 * names friend-0, friend-1 and so on. Request lookups return empty dictionaries, and the remaining
 * operations throw NotImplementedException, so only the listing paths return data. No state is
 * kept between calls, so nothing a caller does changes later results.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RainierClientSDK.source.Friend;
using SharedLogicUtils.DataTypes;

namespace DefaultNamespace
{
    public class LotsOfFriendsTestQuery : IFriendService
    {
        public Task<bool> BlockFriendRequestAsync(string accountId, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> UnblockUserAsync(string accountId, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        

        public ReadOnlyDictionary<string, FriendInfo> blockedFriends { get; }
        /// <summary>
        /// Each read builds a new dictionary of 151 entries, so two reads of this property share no
        /// keys and no FriendInfo instances; keys cached from one read will not be found in the
        /// next.
        /// </summary>
        public ReadOnlyDictionary<string, FriendInfo> friends
        {
            get
            {
                var friends = new Dictionary<string, FriendInfo>{};
                for (int i = 0; i < 151; i++)
                {
                    var friend = new FriendInfo
                    {
                        screenName = $"friend-{i}"
                    };
                    // A fresh GUID per entry keeps the keys distinct, so Add never meets a
                    // duplicate key.
                    friends.Add(System.Guid.NewGuid().ToString(), friend);
                }
                return new ReadOnlyDictionary<string, FriendInfo>(friends);
            }
        }
        /// <summary>
        /// Returns a new empty dictionary on every read.
        /// </summary>
        public ReadOnlyDictionary<string, FriendInfo> requests { get
        {
            var requests = new Dictionary<string, FriendInfo>{};
            return new ReadOnlyDictionary<string, FriendInfo>(requests);
        }}
        public Task<ReadOnlyDictionary<string, FriendInfo>> GetBlockedAsync(System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Completes synchronously with an empty dictionary, since nothing is awaited; onError is
        /// never invoked.
        /// </summary>
        public async Task<ReadOnlyDictionary<string, FriendInfo>> GetAllRequestsAsync(
            System.Action<ErrorResponse> onError)
        {
            return new ReadOnlyDictionary<string, FriendInfo>(new Dictionary<string, FriendInfo>());
        }

        public Task<ReadOnlyDictionary<string, FriendInfo>> GetAllRequestsAsync(List<string> profileKeys, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> SendFriendRequestAsync(string accountId, string screenName, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> RejectFriendRequestAsync(string accountId, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> AcceptFriendRequestAsync(string accountId, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Builds 150 entries on every call and ignores profileKeys and onError; the GUID keys
        /// differ from one call to the next.
        /// </summary>
        public async Task<ReadOnlyDictionary<string, FriendInfo>> GetFriendsAsync(
            List<string> profileKeys, System.Action<ErrorResponse> onError)
        {
            var friends = new Dictionary<string, FriendInfo>();
            for (int i = 0; i < 150; i++)
            {
                var friend = new FriendInfo()
                {
                    screenName = $"friend-{i}"
                };
                friends.Add(System.Guid.NewGuid().ToString(), friend);
            }

            return new ReadOnlyDictionary<string, FriendInfo>(friends);
        }

        public Task<bool> RemoveFriendAsync(string accountId, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> IsFriendOnlineAsync(string accountId, System.Action<ErrorResponse> onError)
        {
            throw new System.NotImplementedException();
        }

        public void SetAuthToken(string token)
        {
            throw new System.NotImplementedException();
        }
    }
}

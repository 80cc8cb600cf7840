// Stand-in for the game server's client SDK: the player's inbox kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Platform.Sdk.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Sdk.Models.Inbox;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Inbox;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;

namespace RainierClientSDK.source.Inbox
{
    public static class Inbox
    {
        private static InboxResponse Page(ResponseType type, Func<InboxMessageInfo, bool> filter)
        {
            var response = new InboxResponse { responseType = type };
            response.messages.AddRange(LocalServer.Instance.InboxMessages.Where(filter));
            return response;
        }

        public static Task<InboxResponse> LatestInboxMessagesAsync(string paginationKey, Action<ErrorResponse> onError)
        {
            return Task.FromResult(Page(ResponseType.GetLatestInboxMessages, m => true));
        }

        public static Task<InboxResponse> GetInboxMessageById(string messageId, Action<ErrorResponse> onError)
        {
            return Task.FromResult(Page(ResponseType.GetInboxMessageById, m => m.messageId == messageId));
        }

        public static Task<InboxResponse> MarkMessageRecieved(string messageId, Action<ErrorResponse> onError)
        {
            var page = Page(ResponseType.MarkMessageReceived, m => m.messageId == messageId);
            page.messages.ForEach(m => m.receivedOn = m.receivedOn == 0 ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : m.receivedOn);
            return Task.FromResult(page);
        }

        public static Task<InboxResponse> MarkMessageSeen(string messageId, Action<ErrorResponse> onError)
        {
            var page = Page(ResponseType.MarkMessageSeen, m => m.messageId == messageId);
            page.messages.ForEach(m => m.seenOn = m.seenOn == 0 ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : m.seenOn);
            return Task.FromResult(page);
        }

        // Claiming removes the message and grants its payload: the items a SINGLE_ITEM message lists, or the item set an
        // ITEMSET or awardItem message names; the granted items come back in redeemedItemData.
        public static Task<InboxServiceResponse> ClaimInboxRewards(InboxMessageInfo message, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            var response = new InboxServiceResponse { success = server.InboxMessages.RemoveAll(m => m.messageId == message.messageId) > 0 };
            if (response.success && message.data != null && message.data.TryGetValue("payload", out var json))
            {
                var action = JsonConvert.DeserializeObject<InboxDataPayload>(json)?.action;
                var granted = new List<ItemData>();
                if (action?.action == InboxDataPayloadAction.Action.SINGLE_ITEM)
                {
                    foreach (var item in JObject.Parse(action.metadata)["itemSet"]?.ToObject<List<ItemData>>() ?? new List<ItemData>())
                    {
                        server.AddItem(item.clientId, item.amount);
                        granted.Add(item);
                    }
                }
                else if (action != null)
                {
                    granted = server.GrantItemSet(action.metadata);
                }
                response.redeemedItemData.Add(new InboxServiceResponse.ClaimResponseData { grantedItemData = granted });
            }
            return Task.FromResult(response);
        }
    }
}

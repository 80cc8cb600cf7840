// Stand-in for the game server's client SDK: the player's inbox kept by the StandInServer.
using System;
using System.Linq;
using System.Threading.Tasks;
using Platform.Sdk.Models;
using Newtonsoft.Json;
using Platform.Sdk.Models.Inbox;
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

        // Claiming grants the item set of the message's "awardItem" payload action and removes the message.
        public static Task<InboxServiceResponse> ClaimInboxRewards(InboxMessageInfo message, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            bool found = server.InboxMessages.RemoveAll(m => m.messageId == message.messageId) > 0;
            if (found && message.data != null && message.data.TryGetValue("payload", out var json))
            {
                var action = JsonConvert.DeserializeObject<InboxDataPayload>(json)?.action;
                if (action != null && action.action == InboxDataPayloadAction.Action.awardItem)
                {
                    server.GrantItemSet(action.metadata);
                }
            }
            return Task.FromResult(new InboxServiceResponse { success = found });
        }
    }
}

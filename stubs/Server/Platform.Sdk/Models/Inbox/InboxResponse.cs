// Stand-in for the platform SDK inbox models: one page of inbox messages and the message record.
using System;
using System.Collections.Generic;

namespace Platform.Sdk.Models.Inbox
{
    public enum ResponseType
    {
        GetLatestInboxMessages,
        GetInboxMessageById,
        MarkMessageReceived,
        MarkMessageSeen,
        // The hub's unread dots (the overflow menu's, the play screen's) read the pages of latest messages under these names.
        HUB_MESSAGES = GetLatestInboxMessages,
        UnRead = GetLatestInboxMessages
    }

    public enum InboxMessageType
    {
        Text,
        Text_UGC
    }

    public class InboxResponse
    {
        public ResponseType responseType;
        public Status status = Status.DONE;
        public string message = "";
        public string paginationKey = "";
        public List<InboxMessageInfo> messages = new List<InboxMessageInfo>();

        public bool success => status == Status.DONE;

        public List<InboxMessageInfo> GetInboxData() => messages;

        public string GetPaginationKey() => paginationKey;

        public void Copy(InboxResponse target)
        {
            target.responseType = responseType;
            target.status = status;
            target.message = message;
            target.paginationKey = paginationKey;
            target.messages = new List<InboxMessageInfo>(messages);
        }
    }

    public class InboxMessageInfo
    {
        public string messageId;
        public string recipientId;
        public string senderId;
        public InboxMessageType type;
        public Dictionary<string, string> data = new Dictionary<string, string>();
        // Times are Unix epoch milliseconds; 0 means not yet.
        public long createdOn;
        public long expiresOn;
        public long receivedOn;
        public long seenOn;

        public long ConvertCreatedOnFromEpochToTicks() => EpochMsToTicks(createdOn);

        public long ConvertExpiresOnFromEpochToTicks() => EpochMsToTicks(expiresOn);

        private static long EpochMsToTicks(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcTicks;
    }
}

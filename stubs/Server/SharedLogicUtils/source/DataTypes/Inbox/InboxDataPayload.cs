// Stand-in for the shared logic library: the JSON payload of an inbox message and its action.
namespace SharedLogicUtils.source.DataTypes.Inbox
{
    public class InboxDataPayloadAction
    {
        public enum Action
        {
            None,
            Open,
            Login,
            awardItem,
            SINGLE_ITEM,
            ITEMSET
        }

        public Action action;
        public string metadata;
    }

    public class InboxDataPayload
    {
        public string headerTextId;
        public string bodyTextId;
        public long expiration;
        public InboxDataPayloadAction action;
    }
}

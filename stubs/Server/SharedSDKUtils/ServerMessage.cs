// Stand-in for the shared SDK library: a game message sent through the match service.
namespace SharedSDKUtils
{
    public enum MessageType
    {
        SAVE_PLAYER_OPERATIONS,
        OrderedForwardMatchMessage
    }

    public class ServerMessage
    {
        public MessageType messageType;
        public object[] args;
        public string accountID;
        public string operationID;
        public string matchID;

        public ServerMessage(MessageType messageType, object[] args, string accountID, string operationID, string matchID)
        {
            this.messageType = messageType;
            this.args = args;
            this.accountID = accountID;
            this.operationID = operationID;
            this.matchID = matchID;
        }
    }
}

// Stand-in for the match rules library: the result of one player operation as the server sends it.
using System.Collections.Generic;

namespace MatchLogic
{
    public class PlayerOperation
    {
        public string accountID;
        public string matchID;
        public string actionGuid;
        public string originEntityID;
        public string operationType;
    }

    public class MatchOperationResult
    {
        public string operationID;
        public int operationNumber;
        public OperationStatus operationStatus;
        public PlayerOperation playerOperation = new PlayerOperation();
        public List<ActionModification> actionModifications = new List<ActionModification>();
        public List<string> completedSelections = new List<string>();
        public bool doesNotInterruptSelection;
        public bool isInputUpdate;
    }
}

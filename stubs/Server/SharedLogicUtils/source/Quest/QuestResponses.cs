// Stand-in for the shared logic library: quest service responses.
using System.Collections.Generic;
using SharedLogicUtils.DataTypes.Quest;

namespace SharedLogicUtils.source.Quest.Responses
{
    public class CompleteQuestResponse
    {
        public enum Status
        {
            OK,
            SUCCESS = OK,
            UNKNOWN_STATUS_CODE
        }

        public Status status;
        public string message;
        public List<BaseQuestData> updatedQuests = new List<BaseQuestData>();

        public void CopyFrom(CompleteQuestResponse other)
        {
            status = other.status;
            message = other.message;
            updatedQuests = other.updatedQuests;
        }
    }

    public class GetAllDefinedQuestsResponse
    {
        public bool success;
        public List<BaseQuestData> results = new List<BaseQuestData>();
    }
}

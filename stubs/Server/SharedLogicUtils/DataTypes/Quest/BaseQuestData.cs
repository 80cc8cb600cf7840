// Stand-in for the shared logic library: a player's quest and its goal conditions.
using System;
using System.Collections.Generic;
using LANNOLIXTypes.Models.Quest;

namespace SharedLogicUtils.DataTypes.Quest
{
    public class QuestGoalCondition
    {
        public QuestGoalAction questGoalAction;
        public int goalAmount;
        public int trackedAmountTotal;
        public int conditionAmount;
        public string conditionMetadata;

        public bool GetIsComplete() => trackedAmountTotal >= goalAmount;
    }

    public class BaseQuestData
    {
        public string questEntryId;
        public string questName;
        public string questDescription;
        public string questRewardItemSetId;
        public QuestFrequency questFrequency;
        public int expansionChallengeExpReward;
        public bool isClaimed;
        public bool isReroll;
        public bool rerollAvailable = true;
        public DateTime updateTime;
        public List<QuestGoalCondition> questGoalConditions = new List<QuestGoalCondition>();

        public bool GetIsQuestComplete() => questGoalConditions.Count > 0 && questGoalConditions.TrueForAll(c => c.GetIsComplete());

        public bool GetIsRerollable() => rerollAvailable && !isReroll && !isClaimed;

        public DateTime GetUpdateTime() => updateTime;
    }
}

namespace LANNOLIXTypes.Models.Quest
{
    public enum QuestFrequency
    {
        DAILY,
        CHALLENGE
    }

    public enum QuestGoalAction
    {
        None,
        Daily
    }
}

// Stand-in for the game server's client SDK: the player's quests kept by the StandInServer; a quest is completed (claimed) once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Quest.Responses;
using RainierClientSDK.source.Quest.Responses;
using StandInServer;

namespace RainierClientSDK.source.Quest.Responses
{
    public class SetAvailableQuestsResponse
    {
        public bool success;
        public List<BaseQuestData> resultList = new List<BaseQuestData>();
    }
}

namespace RainierClientSDK.source.Quest
{
    public static class Quest
    {
        private static List<BaseQuestData> Quests => LocalServer.Instance.Quests;

        public static void GetCachedQuests(ref List<BaseQuestData> quests)
        {
            quests = quests ?? new List<BaseQuestData>();
            quests.Clear();
            quests.AddRange(Quests.Select(LocalServer.CopyQuest));
        }

        public static Task<List<BaseQuestData>> GetQuestsAsync(List<BaseQuestData> results, Action<ErrorResponse> onError)
        {
            GetCachedQuests(ref results);
            return Task.FromResult(results);
        }

        public static Task<bool> RefreshQuests(Action<ErrorResponse> onError) => Task.FromResult(true);

        // With no replacement given, the server draws one for that slot from its quest pool.
        public static Task<bool> RerollQuest(string questEntryId, Action<ErrorResponse> onError, BaseQuestData replacement)
        {
            int index = Quests.FindIndex(q => q.questEntryId == questEntryId);
            if (index >= 0 && replacement != null)
            {
                Quests[index] = LocalServer.CopyQuest(replacement);
                return Task.FromResult(true);
            }
            bool rerolled = LocalServer.Instance.RerollQuest(questEntryId);
            if (!rerolled)
            {
                onError?.Invoke(new ErrorResponse(404, $"quest '{questEntryId}' can't be rerolled"));
            }
            return Task.FromResult(rerolled);
        }

        public static Task<CompleteQuestResponse> CompleteQuestAsync(string questEntryId, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var quest = Quests.FirstOrDefault(q => q.questEntryId == questEntryId);
            var response = new CompleteQuestResponse();
            if (quest == null || quest.isClaimed || !quest.GetIsQuestComplete())
            {
                response.status = CompleteQuestResponse.Status.UNKNOWN_STATUS_CODE;
                response.message = quest == null ? "no such quest" : quest.isClaimed ? "quest already completed" : "quest goals not met";
                return Task.FromResult(response);
            }
            quest.isClaimed = true;
            LocalServer.Instance.GrantItemSet(quest.questRewardItemSetId);
            response.status = CompleteQuestResponse.Status.OK;
            response.updatedQuests = Quests.Select(LocalServer.CopyQuest).ToList();
            return Task.FromResult(response);
        }

        public static Task<GetAllDefinedQuestsResponse> GetAllDefinedQuests(Action<ErrorResponse> onError)
        {
            return Task.FromResult(new GetAllDefinedQuestsResponse { success = true, results = Quests.Select(LocalServer.CopyQuest).ToList() });
        }

        public static Task<SetAvailableQuestsResponse> SetAvailableQuests(List<BaseQuestData> quests, Action<ErrorResponse> onError)
        {
            Quests.Clear();
            Quests.AddRange(quests.Where(q => q != null).Select(LocalServer.CopyQuest));
            return Task.FromResult(new SetAvailableQuestsResponse { success = quests.Count >= 2, resultList = new List<BaseQuestData>(quests) });
        }
    }
}

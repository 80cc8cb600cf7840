/*
 * Wraps quest service calls as coroutines that callers yield on, passing in lists the results are
 * written into. Every call takes a turn through a FIFO of GUIDs: it waits until its GUID is at the
 * head, runs the service task, then dequeues, so quest requests never overlap. OnQuestsUpdated
 * fires after an OK completion, an active-quest fetch that returns a full pair, and a successful
 * debug assignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Quest.Responses;
using RainierClientSDK;
using RainierClientSDK.source.Commerce;
using RainierClientSDK.source.Quest;
using RainierClientSDK.source.Quest.Responses;
using UnityEngine;

public class QuestManager : ManagerSingleton<QuestManager>
{
    private readonly Queue<Guid> _requestQueue = new Queue<Guid>();

    public Action     OnQuestsUpdated;
    public bool       IsInitialized { get; private set; }
    public override List<Type> Dependencies { get { return
        new List<Type>() { typeof(NetworkManager)};
    } }

    protected override IEnumerator Initialize()
    {
        // IsInitialized stays false until the first active-quest fetch has finished and each
        // quest, with its goal conditions, has been written out as text.
        IsInitialized = false;

        yield return null;

        // Get all active quests and describe all of the data.
        var quests = new List<BaseQuestData>();
        // GetActiveQuests takes its own turn in the queue, so Initialize enqueues no GUID itself.
        yield return GetActiveQuests(quests);

        int questCount = quests.Count;
        StringBuilder sb = new StringBuilder();

        foreach(BaseQuestData quest in quests)
        {
            sb.Clear();
            sb.Append("Quest entry id : ").AppendLine(quest.questEntryId)
              .Append("Quest Name  : ").AppendLine(quest.questName)
              .Append("Quest Reward Id : ").AppendLine(quest.questRewardItemSetId)
              .Append("Quest is complete : ").AppendLine(quest.GetIsQuestComplete().ToString());

            foreach (QuestGoalCondition condition in quest.questGoalConditions)
            {
                sb.Append("  Condition goal action : ").AppendLine(condition.questGoalAction.ToString())
                  .Append("  Condition goal amount : ").AppendLine(condition.goalAmount.ToString())
                  .Append("  Condition goal tracked amount : ").AppendLine(condition.trackedAmountTotal.ToString());
            }
        }

        IsInitialized = true;
    }

    public IEnumerator RerollQuest(BaseQuestData questData, List<BaseQuestData> newQuests )
    {
        System.Guid guid = System.Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        while (_requestQueue.Peek() != guid)
        {			
            yield return null;
        }

        Task<bool>  asyncTask = RainierClientSDK.source.Quest.Quest.RerollQuest(questData.questEntryId, OnQueryServiceError, null);

        while (!asyncTask.IsCompleted)
        {
            yield return null;
        }

        // The turn is released before the follow-up fetch because GetActiveQuests enqueues its own
        // GUID; still holding this one would leave it waiting forever behind its caller.
        _requestQueue.Dequeue();

        // On a false result newQuests is left untouched.
        if (asyncTask.Result)
        {
            yield return GetActiveQuests(newQuests);
        }
    }

    public IEnumerator RefreshQuests( List<BaseQuestData> newQuests )
    {
        System.Guid guid = System.Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        while (_requestQueue.Peek() != guid)
        {			
            yield return null;
        }

        Task<bool>  asyncTask = RainierClientSDK.source.Quest.Quest.RefreshQuests(OnQueryServiceError);

        while (!asyncTask.IsCompleted)
        {
            yield return null;
        }

        // Released first for the same reason as in RerollQuest.
        _requestQueue.Dequeue();

        if (asyncTask.Result)
        {
            yield return GetActiveQuests(newQuests);
        }
    }

    // responseReference  is set if it is not null. It will be updated with the data that the service sent back
    // The string message will have a text description of the issue
    public IEnumerator CompleteQuest (BaseQuestData questData, CompleteQuestResponse responseReference)
    {
        Guid guid = Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        while (_requestQueue.Peek() != guid)
        {
            yield return null;
        }

        //Dont really need a response from the quest complete call but we can use it for debugging or future expansion 
        Task<CompleteQuestResponse> asyncTask = RainierClientSDK.source.Quest.Quest.CompleteQuestAsync(questData.questEntryId, ActionGroupType.QUEST, OnQueryServiceError);

        while (!asyncTask.IsCompleted)
        {
            yield return null;
        }

        // A faulted or cancelled call is reported through responseReference with
        // UNKNOWN_STATUS_CODE and the exception text.
        if (asyncTask.Status != TaskStatus.RanToCompletion)
        {
            if (responseReference != null)
            {
                responseReference.status    = CompleteQuestResponse.Status.UNKNOWN_STATUS_CODE;
                responseReference.message   = asyncTask.Exception?.ToString();
            }
        }
        else
        {
            if (asyncTask.Result.status == CompleteQuestResponse.Status.OK)
            {
                // Only an OK status announces changed quests; any other status is still copied
                // into responseReference.
                OnQuestsUpdated?.Invoke();
            }

            if (responseReference != null)
            {
                responseReference.CopyFrom(asyncTask.Result);
            }
        }

        // The currency fetch is awaited while the turn is still held, so no other quest request
        // starts until it finishes; its result is not read here.
        Task<ReadOnlyDictionary<CurrencyType, long>> currencyTask = Commerce.GetCurrencyAsync(OnQueryServiceError);

        while(!currencyTask.IsCompleted)
        {
            yield return null;
        }

        _requestQueue.Dequeue();
    }

    public IEnumerator GetActiveQuests (List<BaseQuestData> results, bool useCachedResults = false)
    {
        System.Guid guid = System.Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        while (_requestQueue.Peek() != guid)
        {			
            yield return null;
        }

        var asyncTask = RainierClientSDK.source.Quest.Quest.GetQuestsAsync(results, OnQueryServiceError);

        while (!asyncTask.IsCompleted)
        {
            yield return null;
        }

        bool shouldUpdateQuests = false;

        // The fetch counts as a full update only when exactly two quests come back and both are
        // non-null; three entries, or [quest, null], fill results but raise no OnQuestsUpdated.
        if (results.Count != 2)
        {
            shouldUpdateQuests = true;
        }
        else
        {
            if (results[0] == null)
            {
                shouldUpdateQuests = true;
            }

            if (results[1] == null)
            {
                shouldUpdateQuests = true;
            }
        }

        if (!shouldUpdateQuests)
        {
            OnQuestsUpdated?.Invoke();
        }

        _requestQueue.Dequeue();
    }

    public IEnumerator GetAllQuests (List<BaseQuestData> results)
    {
        Guid guid = Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        while (_requestQueue.Peek() != guid)
        {
            yield return null;
        }

        Task<GetAllDefinedQuestsResponse> asyncTask = RainierClientSDK.source.Quest.Quest.GetAllDefinedQuests(OnQueryServiceError);

        while (!asyncTask.IsCompleted)
        {
            yield return null;
        }

        // results is cleared before the status check, so a failed or unsuccessful call hands the
        // caller an empty list.
        results.Clear();

        if (asyncTask.Status != TaskStatus.RanToCompletion)
        {
            // The early exit must still dequeue, or every later request would wait forever at
            // Peek.
            _requestQueue.Dequeue();
            yield break;
        }
        if (asyncTask.Result.success)
        {
            results.AddRange(asyncTask.Result.results);
        }

        // One extra frame passes before the turn is released.
        yield return null;
        _requestQueue.Dequeue();
    }

    //--------------------------- Testing functions ---------------------------------

    public IEnumerator Debug_SetActiveQuests (List<BaseQuestData> results)
    {
        System.Guid guid = System.Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        while (_requestQueue.Peek() != guid)
        {			
            yield return null;
        }
        
        var asyncTask = RainierClientSDK.source.Quest.Quest.SetAvailableQuests(results, OnQueryServiceError);

        while (!asyncTask.IsCompleted)
        {
            yield return null;
        }

        // results must already hold at least two entries, since indices 0 and 1 are overwritten
        // with the first two returned quests rather than appended.
        if (asyncTask.Status == TaskStatus.RanToCompletion && asyncTask.Result.success)
        {
            results[0] = asyncTask.Result.resultList[0];
            results[1] = asyncTask.Result.resultList[1];

            OnQuestsUpdated?.Invoke();
        }

        _requestQueue.Dequeue();
    }

    //--------------------------- Error handling ---------------------------------

    //This can also be done with a lambda expression  OnQueryServiceError = (response) => ...
    private static void OnQueryServiceError(ErrorResponse response)
    {
    }
}

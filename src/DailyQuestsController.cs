/*
 * Keeps two daily quest panels filled with the player's active quests and refreshes them when the
 * earliest quest update time is reached. Quest lists arrive from three paths: an active-quest
 * fetch, a reroll result, or a successful complete-quest response. Each path ends in UpdateQuests,
 * which fills the panels and restarts the single pending refresh countdown. The countdown is held
 * back by a retry backoff of 2^retries seconds after the last refresh, capped at 64 seconds.
 * Initialize and RerollQuest reset that backoff.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using LANNOLIX.Graphics;
using SharedLogicUtils.source;
using SharedLogicUtils.source.Quest.Responses;
using UnityEngine;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Audio.API;

public class DailyQuestsController : MonoBehaviour
{
    public DailyQuestPanelParts? questPanelA;
    public DailyQuestPanelParts? questPanelB;
    
    /// <summary>
    /// Set by Initialize and used by CompleteQuest, so Initialize must run before any quest is
    /// completed.
    /// </summary>
    private ExpansionChallengeServerData? _serverData;
    
    /// <summary>
    /// DateTime.MinValue together with _retries sets the backoff floor, MinValue plus 2^_retries
    /// seconds, which is always earlier than a real update time.
    /// </summary>
    private DateTime _lastRefreshTime = DateTime.MinValue;
    /// <summary>
    /// Holds the one pending refresh countdown, so a new list can stop it before starting another.
    /// </summary>
    private Coroutine? updateQuestsCoroutine = null;
    private int _retries = 0;
    
    /// <summary>
    /// True only when the last list had at least two quests. Otherwise both panels were given null.
    /// </summary>
    public bool HasValidQuests { get; private set; }

    public void Initialize(ExpansionChallengeServerData serverData)
    {
        _serverData = serverData;

        if (questPanelA)
        {
            // Both panels report completion through CompleteQuest, so their responses go back
            // through UpdateQuests.
            questPanelA!.Init(this, CompleteQuest);
        }

        if (questPanelB)
        {
            questPanelB!.Init(this, CompleteQuest);
        }

        _retries = 0;
        _lastRefreshTime = DateTime.MinValue;
        
        // The first load runs on the shared AnywhereCoroutine runner instead of this component.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadQuests());
    }

    public void RefreshQuestData()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadQuests());
    }
    
    public void RefreshQuestData(List<BaseQuestData> quests)
    {
        StartCoroutine(LoadQuests(quests));
    }

    
    public IEnumerator RefreshQuestData(DateTime updateTime)
    {
        // Backoff floor. With _retries at 3 and the last refresh at T, the refresh cannot run
        // before T+8s, even if updateTime is earlier.
        var timeSinceLastRefresh = _lastRefreshTime + TimeSpan.FromSeconds(Mathf.Pow(2, _retries));
        updateTime = updateTime > timeSinceLastRefresh ? updateTime : timeSinceLastRefresh;
        
        var waitOneSecond = new WaitForSeconds(1f);
        var timeDelta = updateTime - DateTime.UtcNow;
        
        // While the target is more than a minute away, the check runs once a second; inside the
        // last minute it runs every frame so the refresh lands close to the target.
        while (timeDelta.TotalMinutes > 1)
        {
            yield return waitOneSecond;
            timeDelta = updateTime - DateTime.UtcNow;
        }

        while (timeDelta.Ticks > 0)
        {
            yield return null;
            timeDelta = updateTime - DateTime.UtcNow;
        }
        
        _lastRefreshTime = DateTime.UtcNow;
        // Each refresh doubles the next minimum gap (1, 2, 4 … 64 s). The clamp keeps _retries at
        // 6 or less.
        _retries = Mathf.Clamp(++_retries, 0, 6);
        RefreshQuestData();
    }

    private IEnumerator LoadQuests()
    {
        var quests = new List<BaseQuestData>();
        yield return QuestManager.instance.GetActiveQuests(quests, false);
        yield return LoadQuests(quests);
    }

    private IEnumerator LoadQuests(List<BaseQuestData> quests)
    {
        UpdateQuests(quests);
        
        yield break;
    }

    private void UpdateQuests(List<BaseQuestData> quests)
    {
        // Fewer than two quests, or a null list, counts as invalid, and both panels are cleared.
        HasValidQuests = quests != null && quests.Count >= 2;

        questPanelA!.Setup(HasValidQuests ? quests![0] : null);
        questPanelB!.Setup(HasValidQuests ? quests![1] : null);

        // Stays MaxValue when there are no quests, so the countdown started below just keeps
        // waiting until it is stopped.
        DateTime nextQuestExpiration = DateTime.MaxValue;

        // A null list is treated as empty, as the panels handle it above.
        foreach (var quest in quests ?? new List<BaseQuestData>())
        {
            var updateTime = quest.GetUpdateTime();
            if (updateTime < nextQuestExpiration)
            {
                nextQuestExpiration = updateTime;
            }
        }

        if (updateQuestsCoroutine != null)
        {
            // Stopping the old countdown first keeps only one refresh pending at a time.
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(updateQuestsCoroutine);
            updateQuestsCoroutine = null;
        }

        updateQuestsCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(RefreshQuestData(nextQuestExpiration));
    }

    private IEnumerator GetRerolledQuest(BaseQuestData questData)
    {
        var questsResult = new List<BaseQuestData>();
        yield return QuestManager.instance.RerollQuest(questData, questsResult);
        yield return LoadQuests(questsResult);
    }

    private void CompleteQuest(BaseQuestData questData, Action<CompleteQuestResponse>? onComplete)
    {
        // Combined delegates run in order, so OnCompleteQuestResponse updates the panels before
        // the caller's onComplete runs. A null onComplete adds nothing.
        StartCoroutine(_serverData!.CompleteQuest(questData, new Action<CompleteQuestResponse>(OnCompleteQuestResponse) + onComplete));
    }

    private void OnCompleteQuestResponse(CompleteQuestResponse completeQuestResponse)
    {
        // Panels change only when the status is OK; any other status leaves the current quests in
        // place.
        if (completeQuestResponse.status == CompleteQuestResponse.Status.OK)
        {
            UpdateQuests(completeQuestResponse.updatedQuests);
        }
    }
    
    public void RerollQuest(BaseQuestData questData)
    {
        // A reroll resets the backoff, so the refresh countdown set from the rerolled list follows
        // the quests' own update time.
        _retries = 0;
        _lastRefreshTime = DateTime.MinValue;
        StartCoroutine(GetRerolledQuest(questData));
    }
}

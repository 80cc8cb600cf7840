/*
 * Keeps a client-side cache of player stats keyed by gameplay type and mode, filled from the
 * PlayerStats service. Fetches run as coroutines that take turns through a FIFO of GUIDs, so one
 * request is in flight at a time and results apply in request order. OnStatsUpdated fires after
 * each successful fetch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchLogic;
using RainierClientSDK.source.PlayerStats;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.PlayerStats;
using UnityEngine;

public class PlayerStatsManager : ManagerSingleton<PlayerStatsManager>
{
    /// <summary>
    /// The coroutine whose GUID is at the head is the one allowed to run its request; EndTurn
    /// removes it.
    /// </summary>
    private readonly Queue<System.Guid> _requestQueue = new Queue<System.Guid>();

    private Dictionary<string, TrackedStats> gameplayTypeAndModeToStatsMap = new Dictionary<string, TrackedStats>();

    public System.Action OnStatsUpdated;

    public override List<System.Type> Dependencies { get { return
        new List<System.Type>() { typeof(NetworkManager)};
    } }

    protected override IEnumerator Initialize()
    {
        // The full fetch is started without waiting for it, so Initialize can finish before the
        // stats arrive.
        UpdateAllStats();
        yield break;
    }

    public void UpdateAllStats()
    {
        StartCoroutine(UpdateAllStatsCoroutine());
    }

    public IEnumerator UpdateAllStatsCoroutine()
    {
        yield return WaitForTurn("GetAllStats()");

        Task<AllStatsResult> getAllPlayerStatTask = PlayerStats
                                                                .GetAllPlayerStatsAsync(OnQueryServiceError);

        while (!getAllPlayerStatTask.IsCompleted) { yield return null; }
        
        if (getAllPlayerStatTask.Status == TaskStatus.RanToCompletion && getAllPlayerStatTask.Result != null) {
            // A full fetch replaces the whole map, dropping any entry the service did not return.
            gameplayTypeAndModeToStatsMap = getAllPlayerStatTask.Result.gameTypeAndModeStats;
            OnStatsUpdated?.Invoke();
        }

        EndTurn();
    }

    public void UpdateStats(GameplayType gameplayType, GameMode gameMode)
    {
        StartCoroutine(UpdateStatsCoroutine(gameplayType, gameMode));
    }

    /// <summary>
    /// Queues two refreshes, the current match's type and mode and then the overall-stats key, and
    /// the queue keeps them in that order.
    /// </summary>
    public void UpdateEndGameStats()
    {
        UpdateStats(NetworkMatchController.gameplayType, NetworkMatchController.gameMode);
        UpdateStats(SharedLogicUtils.source.DataTypes.PlayerStats.TrackedStats.GAMEPLAY_TYPE_FOR_OVERALL_STATS, SharedLogicUtils.source.DataTypes.PlayerStats.TrackedStats.GAMEMODE_FOR_OVERALL_STATS);
    }

    public IEnumerator UpdateStatsCoroutine(GameplayType gameplayType, GameMode gameMode)
    {
        yield return WaitForTurn($"UpdateStatsCoroutine({gameplayType}, {gameMode})");

        Task<TrackedStats> getPlayerStatsTask = PlayerStats
                                                .GetPlayerStatsAsync(gameplayType, gameMode, OnQueryServiceError);

        while (!getPlayerStatsTask.IsCompleted) {
            yield return null;
        }
        
        if (getPlayerStatsTask.Status == TaskStatus.RanToCompletion && getPlayerStatsTask.Result != null) {
            string gameTypeAndModeKey   = TrackedStats.GetKey(gameplayType, gameMode);
            // A single fetch overwrites only its own key.
            gameplayTypeAndModeToStatsMap[gameTypeAndModeKey]  = getPlayerStatsTask.Result;
            OnStatsUpdated?.Invoke();
        }
        
        EndTurn();
    }

    private IEnumerator WaitForTurn(string source)
    {
        System.Guid guid = System.Guid.NewGuid();

        _requestQueue.Enqueue(guid);

        // Waits a frame at a time until every earlier request has called EndTurn.
        while (_requestQueue.Peek() != guid)
        {			
            yield return null;
        }
    }

    private void EndTurn()
    {
        _requestQueue.Dequeue();
    }


    /// <summary>
    /// Errors are ignored here; success is judged from the task status and a non-null result.
    /// </summary>
    private static void OnQueryServiceError(ErrorResponse response)
    {
    }

    /// <summary>
    /// Returns null when nothing is cached for the pair, otherwise the stat as a plain object.
    /// </summary>
    public object GetStat(GameplayType gameplayType, GameMode gameMode, TrackedStatType trackedStatType)
    {
        gameplayTypeAndModeToStatsMap.TryGetValue(TrackedStats.GetKey(gameplayType, gameMode), out TrackedStats trackedStats);

        if (trackedStats != null) {
            return trackedStats.GetStat<object>(trackedStatType);
        }

        return null;
    }
}

/*
 * On start, finalizes the claim of pending soft currency and waits for it. When the claim succeeds
 * with a positive amount, it re-fetches currency balances and waits for that too. The claim runs
 * as a nested coroutine on AnywhereCoroutine, and Start waits for it.
 */
using RainierClientSDK.source.PlayerStats;
using SharedLogicUtils;
using LANNOLIX.Coroutines;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using SharedLogicUtils.source.DataTypes;
using UnityEngine;

public class PlayerStatsCurrencyGrantInvoker : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by all instances; PrintTrackedStats returns it.
    /// </summary>
    static string _trackedStats = "";
    IEnumerator Start()
    {
        CreateDebugCommands();
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(GetPendingCurrency());
    }

    void CreateDebugCommands()
    {
      
    }

    IEnumerator GetPendingCurrency()
    {
        // To get the soft currency
        Task<int> finalizeTask = RainierClientSDK.source.PlayerStats.PlayerStats.FinalizeClaimPendingSoftCurrencyAsync( SharedLogicUtils.source.DataTypes.Analytics.ActionGroupType.CLAIM_PENDING_DUST, (response) => { });
        while (!finalizeTask.IsCompleted)
        {
            yield return null;
        }

        if (finalizeTask.IsFaulted)
        {
            foreach (System.Exception x in finalizeTask.Exception.InnerExceptions)
            {
            }
        }
        else if (finalizeTask.Result > 0)
        {
            // A zero or negative claimed amount skips this balance fetch.
            Task<ReadOnlyDictionary<SharedLogicUtils.source.DataTypes.CurrencyType, long>> getCurrencyTask = RainierClientSDK.source.Commerce.Commerce.GetCurrencyAsync((err) => { });
            while (!getCurrencyTask.IsCompleted)
            {
                yield return null;
            }
        }
    }

    string PrintTrackedStats()
    {
        return _trackedStats;
    }
}

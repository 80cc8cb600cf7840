/*
 * On start, fetches the player's unopened boosters from the inventory service and, after a short
 * pause, plays the granting overlay for them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.ScriptableObjects;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RainierClientSDK.source.Inventory;
using System.Threading.Tasks;

public class MainMenuLoadOpenBoosters : MonoBehaviour
{
    private void Start()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine( Activate() );
    }

    private bool _isFaulted = false;

    /// <summary>
    /// Stops without showing anything if the error callback fired, the task faulted, or the result
    /// is null or empty. Each entry maps a booster id to a count, which becomes a BOOSTER item
    /// using the id as both client id and localization id. The three-second wait comes before the
    /// overlay.
    /// </summary>
    public IEnumerator Activate()
    {
        _isFaulted = false;
        var boosters = new Dictionary<string, int>();
        Task<Dictionary<string, int>> getBoosters = RainierClientSDK.Inventory.InventoryService.GetBoostersAsync(boosters, OnGetBoostersAsyncError);
        
        while (!getBoosters.IsCompleted)
        {
            yield return null;
        }

        if (_isFaulted)
            yield break;

        if (getBoosters.IsFaulted)
            yield break;

        if (getBoosters.Result == null)
            yield break;
        if (getBoosters.Result.Count == 0)
            yield break;

        
        var itemDataList = new List<ItemData>();
        
        foreach(var booster in getBoosters.Result)
        {
            var itemData = new ItemData();
            itemData.itemType = ItemData.ItemType.BOOSTER;
            itemData.clientId = booster.Key;
            itemData.contentLocId = booster.Key;
            itemData.amount = booster.Value;

            itemDataList.Add( itemData );
        }

        if (itemDataList.Count == 0)
            yield break;

        yield return new WaitForSeconds( 3f );

        // Display booster unboxing
        yield return ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ActivateAsync(itemDataList.ToArray(),
                "Global_Loading",
                ActionGroupType.AUTO_CLAIM_UNOPENED_BOOSTER
            );
    }

    /// <summary>
    /// Sets the flag that Activate checks once the task has completed.
    /// </summary>
    private void OnGetBoostersAsyncError( ErrorResponse response )
    {
        _isFaulted = true;
    }
}

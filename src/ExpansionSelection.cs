/*
 * Shows one expansion's tile: its logo, plus a bar and label giving how many distinct cards of the
 * set the player owns out of the expansion's maximum. Initialize stores the expansion data, then
 * starts an asynchronous database query by set on a shared coroutine runner. When the query
 * finishes, the owned count is recomputed and the bar is redrawn. SelectExpansion reports this
 * tile's index to the callback passed to Initialize.
 */
using System.Collections;
using System.Collections.Generic;
using CardDatabase.DataAccess;
using SharedLogicUtils.source.Services.Query;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ExpansionSelection : MonoBehaviour {
    public string expansionId { get; private set; } = "";
    public ShopPageExpansionData.CardSeries seriesId { get; private set; } = ShopPageExpansionData.CardSeries.All;
    [SerializeField] private ExpansionLogoLoader logo;

    [Header("Collection Bar")] 
    [SerializeField] private Transform collectionBar;
    [SerializeField] private LocText collectionCountTxt;

    private int expansionIndex = -1;
    private int ownedCollectionCount = 0;
    /// <summary>
    /// Stays 999 until Initialize replaces it with the expansion's maximum card count.
    /// </summary>
    private int maxCollectionCount = 999;
    private System.Action<int> onSelectExpansion;

    public void Initialize(int expansionIndex, ShopPageExpansionData expansionData, System.Action<int> onSelectExpansion = null) {
        this.onSelectExpansion = onSelectExpansion;
        expansionId = expansionData.expansionId;
        seriesId = expansionData.cardSeriesId;
        this.expansionIndex = expansionIndex;
        maxCollectionCount = expansionData.maximumCardCount;
        // expansionId is assigned above because both the logo load and the refresh query read it.
        logo.Load(expansionId);
        RefreshExpansionData();
    }

    public void RefreshExpansionData() {
        AnywhereCoroutine.Instance.StartCoroutine(RefreshExpansionDataRoutine());
    }

    private IEnumerator RefreshExpansionDataRoutine() {
        var queryString = QueryBuilder.GetQueryBySet(expansionId);
        var selectTask =
            ManagerSingleton<CardDatabaseManager>.instance.SelectAsync(queryString);
        yield return selectTask.AsIEnumerator();
        // A faulted query yields an empty result, so the count drops to 0 instead of throwing.
        IEnumerable<CardDataRow> results = selectTask.IsFaulted ? new CardDataRow[0] : selectTask.Result;

        ownedCollectionCount = 0;
        // Used as a set of simplified client ids, so owned rows that simplify to the same id are
        // counted once.
        var dedupeIds = new Hashtable();
        foreach (var card in results) {
            if (card.OwnedQuantity > 0) {
                var simpleId = card.CardID.GetSimplifiedClientId();
                if (!dedupeIds.Contains(simpleId)) {
                    dedupeIds.Add(simpleId, 1);
                    ownedCollectionCount++;
                }
            }
        }

        SetCollectionBar();
    }

    public void SelectExpansion() {
        onSelectExpansion?.Invoke(expansionIndex);
    }

    public void SetCollectionBar() {
        if (collectionCountTxt) {
            collectionCountTxt.SetTextByIDFormat(collectionCountTxt.startResourceId, ownedCollectionCount,
                maxCollectionCount);
        }

        // The owned fraction, clamped to the range 0 to 1, scales the bar horizontally. For
        // example, 45 of 180 gives 0.25.
        var pct = Mathf.Clamp((float)ownedCollectionCount / maxCollectionCount, 0f, 1f);
        collectionBar.transform.localScale = new Vector3(pct, 1f, 1f);
    }

    public Button GetExpansionButton() {
        return this.GetComponentInChildren<Button>();
    }
}

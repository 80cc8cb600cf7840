/*
 * Holds card filter data loaded from the remote config service and exposes it through a singleton.
 * Awake builds a TimeGatedRequest around a static fetch method. Start and any other caller run
 * RequestCardFiltersData, which performs that request and, on success, reloads the data from the
 * cached config, initializes its runtime state and invokes the caller's callback. The fetch and
 * the refresh both write the same cardFiltersData field, so CardFilters stays null until a first
 * request succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchLogic;
using SharedLogicUtils.Config;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using LANNOLIX.Commands;
using UnityEngine;

public class CardFiltersDataManager: MonoSingleton<CardFiltersDataManager> {
    /// <summary>
    /// Null until a request succeeds; each later success replaces the whole object.
    /// </summary>
    private CardFiltersData cardFiltersData;
    private ProfileServiceManager.TimeGatedRequest cardFiltersRequest;
    private Coroutine cardFiltersRequestCo;
    private static readonly ErrorResponse cardFiltersErr = new ErrorResponse();

    public CardFiltersData CardFilters { 
        get {
            return cardFiltersData;
        }
    }

    private void Awake() {
        base.Awake();
        // Awake runs before Start in Unity, so the request exists by the time Start first uses it;
        // if it is missing, RequestCardFiltersData yields nothing.
        cardFiltersRequest = new ProfileServiceManager.TimeGatedRequest(FetchCardFiltersDataFromConfigService, 60f);
    }

    public IEnumerator Start() {
        // Start waits for the first request before setting default option states; if the request
        // fails, CardFilters is still null and the default option states are skipped.
        yield return RequestCardFiltersData(null);
        CardFilters?.SetDefaultOptionStates((GameMode) 2);
    }

    public IEnumerator RequestCardFiltersData(Action onCardFiltersDataRefreshed) {
        if (cardFiltersRequest == null) {
            yield break;
        }
        
        yield return cardFiltersRequest.DoRequest();
        ProfileServiceManager.TimeGatedRequest.ResultCode result = cardFiltersRequest.GetResult();
        // Only REQUEST_SUCCESS passes this test; on any other result the stored data and the
        // callback are left untouched.
        if (result != ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED && result == ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS) {
            // Reads the data again from the cached card_filters document, overwriting what the
            // fetch delegate stored, so InitializeRuntimeData must run again on the new object.
            cardFiltersData = ConfigManager.GetDataFromCachedConfig<CardFiltersData>(ConfigManager.ConfigDocumentType.card_filters, "cardFilters", "");
            cardFiltersData.InitializeRuntimeData();

            onCardFiltersDataRefreshed?.Invoke();
        }
    }

    /// <summary>
    /// Used as the request's delegate. A null document returns false and keeps the old data;
    /// otherwise the document data is converted to CardFiltersData, initialized and stored on the
    /// singleton instance, since this method is static.
    /// </summary>
    private static async Task<bool> FetchCardFiltersDataFromConfigService() {
        IParamCommand<ErrorResponse> command = (IParamCommand<ErrorResponse>) new JoinCommandName<ErrorResponse>(new []{ (ICommand) new JoinCompleteLocal(), (ICommand) new ParamCommand<ErrorResponse>((ParamCommandDelegate<ErrorResponse, ErrorResponse>) fcFail) });
        ConfigDocument configDocument = await ConfigManager.Instance.RequestConfigAsync("card_filters", "us");
        bool result;
        if (configDocument == null) {
            result = false;
        }
        else {
            MonoSingleton<CardFiltersDataManager>.Instance.cardFiltersData = configDocument.Data.ToObject<CardFiltersData>();
            MonoSingleton<CardFiltersDataManager>.Instance.cardFiltersData.InitializeRuntimeData();
            result = true;
        }
        return result;
    }
    
    /// <summary>
    /// Appends the errors of response to the error list of self.
    /// </summary>
    private static void fcFail(ErrorResponse self, ErrorResponse response) {
        self.errors.AddRange(response.errors);
    }
}

/*
 * Loads deck import settings from the remote config service and keeps them on a singleton. Awake
 * wraps a static fetch method in a TimeGatedRequest. Start and any other caller run
 * RequestDeckImportData, which performs the request and, on success, reloads the data from the
 * cached config and invokes the optional callback. DeckImportInfo stays null until a first request
 * succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLogicUtils.Config;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using LANNOLIX.Commands;
using UnityEngine;

public class DeckImportDataManager: MonoSingleton<DeckImportDataManager> {
    private DeckImportData deckImportData;
    private ProfileServiceManager.TimeGatedRequest deckImportDataRequest;
    private Coroutine deckImportDataRequestCo;
    private static readonly ErrorResponse deckImportDataErr = new ErrorResponse();

    public DeckImportData DeckImportInfo { 
        get {
            return deckImportData;
        }
    }

    private void Awake() {
        base.Awake();
        // Awake runs before Start in Unity, so the request exists when Start first uses it.
        deckImportDataRequest = new ProfileServiceManager.TimeGatedRequest(FetchDeckImportDataFromConfigService, 60f);
    }

    public IEnumerator Start() {
        yield return RequestDeckImportData(null);
    }

    /// <summary>
    /// Used as the request's delegate. A null document returns false and keeps the old data;
    /// otherwise the document data is converted to DeckImportData and stored on the singleton
    /// instance, since this method is static.
    /// </summary>
    private static async Task<bool> FetchDeckImportDataFromConfigService() {
        IParamCommand<ErrorResponse> command = new JoinCommandName<ErrorResponse>(new []{ (ICommand) new JoinCompleteLocal(), (ICommand) new ParamCommand<ErrorResponse>((ParamCommandDelegate<ErrorResponse, ErrorResponse>) fcFail) });
        ConfigDocument configDocument = await ConfigManager.Instance.RequestConfigAsync("deck_import_data", "us");
        bool result;
        if (configDocument == null) {
            result = false;
        }
        else {
            Instance.deckImportData = configDocument.Data.ToObject<DeckImportData>();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Yields nothing if Awake has not created the request. Only REQUEST_SUCCESS updates the data
    /// and invokes onDataRefreshed.
    /// </summary>
    public IEnumerator RequestDeckImportData(Action onDataRefreshed = null) {
        if (deckImportDataRequest == null) {
            yield break;
        }
        
        yield return deckImportDataRequest.DoRequest();
        ProfileServiceManager.TimeGatedRequest.ResultCode result = deckImportDataRequest.GetResult();
        if (result != ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED && result == ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS) {
            // Overwrites the object stored by the fetch delegate with a fresh read of the cached
            // deck_import_data document; no further initialization step runs on it.
            deckImportData = ConfigManager.GetDataFromCachedConfig<DeckImportData>(ConfigManager.ConfigDocumentType.deck_import_data, "deckImportData", "");

            onDataRefreshed?.Invoke();
        }
    }

    /// <summary>
    /// Appends the errors of response to the error list of self.
    /// </summary>
    private static void fcFail(ErrorResponse self, ErrorResponse response) {
        self.errors.AddRange(response.errors);
    }
}

/*
 * Keeps the client's single current match and drives it from matchmaking to the match scene.
 * JoinMatchMaking and the two direct-match coroutines check for newer card data, store the queue
 * settings in static fields and hand a context to MatchMaker. OnMatchCreation, subscribed in
 * Initialize, then builds currentMatch, sets isPlayer1 and runs the one stored onMatchCreated
 * callback. Most other SDK handlers drop events whose match ID differs from currentMatchID and
 * queue the rest on UnityMainThreadDispatcher. A stopwatch started at each join times the attempt
 * for the matchmaking-end telemetry. The scene coroutines swap in the versus and match scenes
 * behind fades before MatchManager.StartGame.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using RainierClientSDK.source.Matchmaking;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.Services.Client;
using SharedLogicUtils.source.Services.Query.Contexts;
using SharedSDKUtils;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.NetworkSystem;
using LANNOLIX.SceneManagement;
using LANNOLIX.UI;
using UnityEngine;
using LANNOLIX.Telemetry;
using LANNOLIX.NewRelic;
using Platform.Sdk.Models;
using static CGAnalyticsEvent;
using Newtonsoft.Json.Linq;
using ErrorResponse = SharedLogicUtils.DataTypes.ErrorResponse;

/// <summary>
/// Controls joining match making, match errors sent from the server,
///  and managing overall matches with match IDs
/// </summary>
public static class NetworkMatchController
{
    //Insights Events
    private const string MatchMakeSuccessEvent = "MatchMakeSuccess";
    private const string MatchMakeErrorEvent = "MatchMakeError";
    private const string MatchMakeStartEvent = "MatchMakeStart";
    private const string MatchErrorEvent = "MatchError";
    private const string MatchStartSuccessEvent = "MatchStartSuccess";
    private const string VersusScreenStartSuccessEvent = "VersusScreenStartSuccess";

    /// <summary>
    /// Event schema keys
    /// </summary>
    private const string MatchModeEventKey = "matchmode";
    private const string MatchIDEventKey = "matchID";
    private const string MessageEventKey = "message";

    /// <summary>
    /// Overwritten on each join: JoinMatchMaking copies its argument here and both direct-match
    /// coroutines set Direct. CancelMatchmaking and the timeout handlers branch on it, and
    /// telemetry reports it as queue_type.
    /// </summary>
    public static MatchLogic.GameplayType gameplayType = MatchLogic.GameplayType.Standard;
    /// <summary>
    /// Reported as deck_legality in both matchmaking telemetry events, so it must be set before
    /// SendMatchmakingStartTelemetry runs.
    /// </summary>
    public static MatchLogic.GameMode gameMode = MatchLogic.GameMode.Standard;
    public static string lobbyCode = "";

    /// <summary>
    /// Deck chosen in JoinMatchMaking. SendEnterMatchmaking stamps it as last played and saves it;
    /// a null deck skips that step and sends a null deckID.
    /// </summary>
    private static SharedSDKUtils.DeckInfo activeDeck = null;

    /// <summary>
    /// Friend targeted by the current direct match. CancelMatchmaking passes it to
    /// CancelDirectMatch, so it must be set while a direct proposal is pending.
    /// </summary>
    private static SignedAccountId directMatchOpponent = null;
    /// <summary>
    /// Built in OnMatchCreation from the server's MatchCreated data. matchOrientation stays
    /// Portrait until LoadMatchScene or LoadOfflineMatchScene sets it from the aspect ratio.
    /// </summary>
    public class MatchDetails
    {
        public PlayerDetails[] players;
        public string matchID = "";
        public ScreenOrientation matchOrientation = ScreenOrientation.Portrait;
    }

    /// <summary>
    /// Carried unchanged from JoinMatchMaking to the join-error callback, so the caller gets back
    /// the action it attached; the timeout handlers pass an empty one.
    /// </summary>
    public struct MatchmakeErrorContext
    {
        public Action OnOutfitErrorAction;
    }

    /// <summary>
    /// Scans every match MatchService holds and returns the first, in dictionary enumeration order,
    /// whose gameplayType string parses as a GameplayType. Null details or a null string fail the
    /// parse and are skipped. With no hit it returns false and -1 cast to the enum, so check
    /// foundMatch before using the type.
    /// </summary>
    public static (bool foundMatch, MatchLogic.GameplayType gameplayType) TryGetActiveMatch()
    {
    MatchLogic.GameplayType type;  
        foreach(KeyValuePair<string, RainierClientSDK.MatchInfo> kvp in RainierClientSDK.MatchService._matchLookup)
        {
            if(System.Enum.TryParse<MatchLogic.GameplayType>(kvp.Value?.matchDetails?.gameplayType, out type))
            {
                return (true, type);
            }
        }
        return (false, (MatchLogic.GameplayType)(-1));
    }
    public static bool inMatchQueue
    {
        get
        {
            return RainierClientSDK.source.Matchmaking.MatchMaker.InMatchmaking;
        }
    }
    public static bool inGame
    {
        get
        {
            // Any non-empty game ID held by MatchService counts as being in a game, whether or not
            // currentMatch is set.
            return !string.IsNullOrEmpty(RainierClientSDK.MatchService._gameID);
        }
    }
    /// <summary>
    /// Only OnMatchCreation assigns this and nothing in this class resets it, so after a match ends
    /// it still holds that match until the next one is created.
    /// </summary>
    public static MatchDetails currentMatch { get; private set; }
    /// <summary>
    /// Looked up in MatchService on every read rather than cached. It is null only while no match
    /// has been created, and callers such as GetPlayerInfo dereference it without a check.
    /// </summary>
    public static RainierClientSDK.MatchInfo currentMatchInfo
    {
        get
        {
            if (currentMatch != null)
                return RainierClientSDK.MatchService.GetMatchInfo(currentMatch.matchID);
            return null;
        }
    }
    /// <summary>
    /// Returns an empty string instead of null so the handlers below can call Equals on it before
    /// any match exists; an empty ID never equals a real incoming one.
    /// </summary>
    public static string currentMatchID
    {
        get
        {
            if (currentMatch != null)
                return currentMatch.matchID;
            return "";
        }
    }
    /// <summary>
    /// Copied from MatchService's match info when the match is created. Every local/opponent
    /// mapping below reads it, including board positions and deck indices.
    /// </summary>
    public static bool isPlayer1 { get; private set; }
    public delegate void OnMatchCreated(PlayerDetails[] playerDetails);
    /// <summary>
    /// Holds one callback at a time: each join path sets it to null before adding its own, so a
    /// later join replaces the earlier callback instead of stacking on it.
    /// </summary>
    private static OnMatchCreated onMatchCreated = null;
    private static Action<MatchmakeErrorContext, ErrorResponse> onJoinError = null;
    /// <summary>
    /// Stored by JoinMatchMaking and read later by the error lambda in SendEnterMatchmaking, so a
    /// join that passes no context reports a default one.
    /// </summary>
    private static MatchmakeErrorContext errorContext;
    public static string playerCardBackName;
    public static string opponentCardBackName;

    /// <summary>
    /// Details of both players, set by StartVersusScene before the versus scene loads.
    /// </summary>
    public static PlayerDetails[] playerDetails;

    /// <summary>
    /// Created on the first join and restarted on later ones. SendMatchmakingEndTelemetry stops it,
    /// so InitializeMatchMakingStopWatch must have run first or that call reads a null field.
    /// </summary>
    private static Stopwatch matchMakingTimeStopwatch;
    /// <summary>
    /// Set by a failure callback just before OnMatchCancelled, which reports whatever value this
    /// field holds at that moment.
    /// </summary>
    private static MatchmakingResult matchMakingResult = MatchmakingResult.NotSet;

    /// <summary>
    /// Each name is sent as text in the matchmaking_result telemetry field, so renaming a value
    /// changes what is reported.
    /// </summary>
    private enum MatchmakingResult
    {
        NotSet,
        MatchFound,
        PlayerCancelled,
        ServiceError,
        DirectMatchTimeout,
        MatchmakingOverlayCancelledByTimeout,
        DirectMatchmakingOverlayCancelledByTimeout,
        NoActiveDeck,
        RequeuedByTimeout,
    }

    /// <summary>
    /// Calls Clear first so that calling Initialize again does not attach each handler twice;
    /// removing a handler that is not attached does nothing.
    /// </summary>
    public static void Initialize()
    {
        Clear();
        MatchMaker.onMatchCreated += OnMatchCreation;
        RainierClientSDK.MatchService.receiveMatchReadyUp += OnReceiveMatchReadyUp;
        RainierClientSDK.MatchService.receiveBoardState += OnChangeBoardState;
        RainierClientSDK.MatchService.receiveMatchOperationResult += OnMatchOperationResult;
        RainierClientSDK.MatchService.receiveUpdateCardCount += OnUpdateCardCount;
        RainierClientSDK.MatchService.receivePlayerSelection += OnPlayerSelection;
        RainierClientSDK.MatchService.receiveOpponentSelection += OnOpponentSelection;
        RainierClientSDK.MatchService.receiveEmote += OnReceiveEmote;
        RainierClientSDK.MatchService.receiveSaveOperationString += OnSaveOperationString;
    }

    /// <summary>
    /// Detaches every SDK handler added in Initialize. After this, no match events reach this class
    /// until Initialize runs again.
    /// </summary>
    public static void Clear()
    {
        MatchMaker.onMatchCreated -= OnMatchCreation;
        RainierClientSDK.MatchService.receiveMatchReadyUp -= OnReceiveMatchReadyUp;
        RainierClientSDK.MatchService.receiveBoardState -= OnChangeBoardState;
        RainierClientSDK.MatchService.receiveMatchOperationResult -= OnMatchOperationResult;
        RainierClientSDK.MatchService.receiveUpdateCardCount -= OnUpdateCardCount;
        RainierClientSDK.MatchService.receivePlayerSelection -= OnPlayerSelection;
        RainierClientSDK.MatchService.receiveOpponentSelection -= OnOpponentSelection;
        RainierClientSDK.MatchService.receiveEmote -= OnReceiveEmote;
        RainierClientSDK.MatchService.receiveSaveOperationString -= OnSaveOperationString;
    }

    /// <summary>
    /// Restarting an existing stopwatch resets its elapsed time to zero, so each attempt is timed
    /// from its own start.
    /// </summary>
    public static void InitializeMatchMakingStopWatch()
    {
        if (matchMakingTimeStopwatch == null)
        {
            matchMakingTimeStopwatch = Stopwatch.StartNew();
        }
        else
        {
            matchMakingTimeStopwatch.Restart();
        }
    }

    /// <summary>
    /// Records the queue settings and callbacks in static fields, then starts SendEnterMatchmaking
    /// on the shared coroutine runner and returns at once. The match itself arrives later through
    /// OnMatchCreation.
    /// </summary>
    public static void JoinMatchMaking(SharedSDKUtils.DeckInfo selectedDeck, MatchLogic.GameplayType joinGameplayType, MatchLogic.GameMode joinGameMode, string joinLobbyCode, OnMatchCreated _onMatchCreated, MatchmakeErrorContext errorContext = default, System.Action<MatchmakeErrorContext, ErrorResponse> _onJoinError = null)
    {
        InitializeMatchMakingStopWatch();
        gameplayType = joinGameplayType;
        gameMode = joinGameMode;
        lobbyCode = joinLobbyCode;
        onJoinError = _onJoinError;
        NetworkMatchController.errorContext = errorContext;
        activeDeck = selectedDeck;
        // A forced debug error fails the join without contacting the service. The error callback
        // runs synchronously, no match callback is kept, and end telemetry is sent as
        // ServiceError.
        if (MatchErrorController.IsForcingDebugError())
        {
            onMatchCreated = null;
            onJoinError?.Invoke(NetworkMatchController.errorContext, MatchErrorController.debugErrorResponse);
            matchMakingResult = MatchmakingResult.ServiceError;
            OnMatchCancelled(MatchErrorController.debugErrorResponse);
            return;
        }

        // Read from the cached config here, before SendEnterMatchmaking checks whether a newer
        // revision exists.
        string cardDataVersion = ConfigManager.GetRevisionFromCachedConfig(ConfigManager.ConfigDocumentType.card_databases_manifest);

        // A missing deck gives a null deckID and sets, and a missing outfit gives an empty
        // outfitID. The gameplay type, mode and lobby code are the values just stored above.
        var context = new SharedLogicUtils.source.Services.Query.Contexts.MatchmakingContext
        {
            gameplayType = gameplayType,
            gameMode = gameMode,
            deckID = activeDeck?.id,
            sets = activeDeck?.GetSetIDs(),
            cardDatabaseConfigs = ManagerSingleton<CardDatabaseManager>.instance.cardDbConfigDocs.ToList(),
            outfitID = RainierClientSDK.Inventory.InventoryService.currentOutfit?.collectionID ?? "",
            lobbyCode = lobbyCode,
            currentSeason = RainierClientSDK.source.SeasonRank.SeasonRank.seasonIndex,
            cardDataVersion = cardDataVersion,
        };
        // Nothing is sent to the service until this coroutine runs.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SendEnterMatchmaking(context, _onMatchCreated));
    }

    /// <summary>
    /// Wrapper to call RainierClientSDK.source.Matchmaking.MatchMaker.EnterMatchmaking
    /// </summary>
    public static IEnumerator SendEnterMatchmaking(MatchmakingContext context, OnMatchCreated _onMatchCreated)
    {

        // Check if we need to update the card databases, if so open the mismatch popup and stop
        var isNewCardDataAvailableCheckTask = ConfigManager.IsNewerRevisionAvailable(ConfigManager.ConfigDocumentType.card_databases_manifest);
        // Polls the task once per frame instead of blocking the caller.
        while (!isNewCardDataAvailableCheckTask.IsCompleted)
        {
            yield return null;
        }
        // A faulted check is treated the same as finding newer card data: the mismatch popup opens
        // and matchmaking is not entered, so no start telemetry is sent.
        if (isNewCardDataAvailableCheckTask.IsFaulted || isNewCardDataAvailableCheckTask.Result)
        {
            MatchErrorController.OpenCardDataMismatchPopup();
            yield break;
        }

        // Reads gameMode and gameplayType, which JoinMatchMaking has already stored.
        SendMatchmakingStartTelemetry();

        // Update the deck usage data
        if (activeDeck != null)
        {
            // The deck is marked as played before queuing, even if matchmaking later fails. Save
            // errors go to OnInventoryServiceError.
            activeDeck.SetLastPlayed(DateTime.UtcNow, HUBGameModeController.gameMode);
            InventoryService.deck.UpdateCollection(activeDeck, OnInventoryServiceError);
        }

        // The success callback only tells the overlay the game was joined; the match itself is
        // delivered later through OnMatchCreation. Both callbacks queue their UI and insight work
        // through the dispatcher.
        MatchMaker.EnterMatchmaking(context, message =>
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                ManagerSingleton<OverlayManager>.instance.matchmakingOverlay.OnJoinGame();
            });
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {

            });

        }, (errorResponse) =>
        {
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                onJoinError?.Invoke(errorContext, errorResponse);
            });
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                SendMatchMakeErrorInsight(HUBGameModeController.gameplayType.ToString(), errorResponse.ToString());
            });
            // A join error is recorded as PlayerCancelled, and OnMatchCancelled then closes the
            // overlay and reports that result.
            matchMakingResult = MatchmakingResult.PlayerCancelled;
            OnMatchCancelled(errorResponse);
        });
        // The caller's callback is stored after the request is sent and replaces any earlier one;
        // OnMatchCreation reads it when the match arrives.
        NetworkMatchController.onMatchCreated = null;
        NetworkMatchController.onMatchCreated += _onMatchCreated;

    }

    /// <summary>
    /// Proposes a match to a friend. It checks card data, times the attempt, requires an active
    /// deck for the mode, then sends a direct-match request; the match created later starts the
    /// versus scene itself.
    /// </summary>
    public static IEnumerator ProposeDirectMatch(MatchLogic.GameMode proposedMode, SignedAccountId friend, Action onSuccess, Action<ErrorResponse> onFailure)
    {
        var isNewerCardDataAvailableTask = ConfigManager.IsNewerRevisionAvailable(ConfigManager.ConfigDocumentType.card_databases_manifest);
        while (!isNewerCardDataAvailableTask.IsCompleted)
        {
            yield return null;
        }
        if (isNewerCardDataAvailableTask.IsFaulted || isNewerCardDataAvailableTask.Result)
        {
            MatchErrorController.OpenCardDataMismatchPopup();
            yield break;
        }
        // Started before the deck check so the NoActiveDeck end telemetry has a stopwatch to stop.
        InitializeMatchMakingStopWatch();
        // Before hitting the service, confirm there is an active deck since we
        // return so quickly success/failure in the editor
        SharedSDKUtils.DeckInfo deck;
        if (!DeckValidationManager.TryGetActiveDeck(proposedMode, out deck))
        {
            SendMatchmakingEndTelemetry(MatchmakingResult.NoActiveDeck);
            // Fails with code 42060 through onFailure without contacting the service.
            onFailure?.Invoke(new ErrorResponse(42060, "no active deck"));
            yield break;
        }

        // Setting Direct here makes CancelMatchmaking and the timeout handlers take their
        // direct-match branches.
        gameplayType = MatchLogic.GameplayType.Direct;
        gameMode = proposedMode;

        // Same as the forced error in JoinMatchMaking, but it also clears the opponent and reports
        // through onFailure after the end telemetry.
        if (MatchErrorController.IsForcingDebugError())
        {
            onMatchCreated = null;
            directMatchOpponent = null;
            matchMakingResult = MatchmakingResult.ServiceError;
            OnMatchCancelled(MatchErrorController.debugErrorResponse);
            onFailure?.Invoke(MatchErrorController.debugErrorResponse);
            yield break;
        }
        string cardDataVersion = ConfigManager.GetRevisionFromCachedConfig(ConfigManager.ConfigDocumentType.card_databases_manifest);
        // Stored before sending so CancelMatchmaking can name this friend while the request is
        // pending.
        directMatchOpponent = friend;

        var context = new SharedLogicUtils.source.Services.Query.Contexts.FriendDirectMatchContext()
        {
            gameMode = proposedMode,
            deckID = deck.collectionID,
            sets = deck.GetSetIDs(),
            cardDatabaseConfigs = ManagerSingleton<CardDatabaseManager>.instance.cardDbConfigDocs.ToList(),
            outfitID = RainierClientSDK.Inventory.InventoryService.currentOutfit.id,
            cardDataVersion = cardDataVersion,
        };

        // On success, the overlay's join notice and onSuccess are both queued through the
        // dispatcher.
        MatchMaker.SendDirectMatch(context, directMatchOpponent, (message) =>
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                ManagerSingleton<OverlayManager>.instance.matchmakingOverlay.OnJoinGame();
            });
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {

            });
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                onSuccess?.Invoke();
            });
        }, message =>
        {
            // A failed proposal clears the opponent and records PlayerCancelled before
            // OnMatchCancelled reports it.
            directMatchOpponent = null;
            matchMakingResult = MatchmakingResult.PlayerCancelled;
            OnMatchCancelled(message);
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                onFailure?.Invoke(message);
            });
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                SendMatchMakeErrorInsight(HUBGameModeController.gameplayType.ToString(), message.ToString());
            });

        });

        // Replaces any earlier match callback with one that keeps the players and loads the versus
        // scene.
        NetworkMatchController.onMatchCreated = null;
        NetworkMatchController.onMatchCreated += (details) =>
            {
                playerDetails = details;
                StartVersusScene(playerDetails);
            };
    }

    /// <summary>
    /// Mirrors ProposeDirectMatch for the invited player, but answers the friend's invitation
    /// instead of sending one.
    /// </summary>
    public static IEnumerator AcceptDirectMatch(MatchLogic.GameMode proposedMode, SignedAccountId friend, Action onSuccess, Action<ErrorResponse> onFailure)
    {
        // Check for a newer card database
        var isNewCardDataAvailableCheckTask = ConfigManager.IsNewerRevisionAvailable(ConfigManager.ConfigDocumentType.card_databases_manifest);
        while (!isNewCardDataAvailableCheckTask.IsCompleted)
        {
            yield return null;
        }
        if (isNewCardDataAvailableCheckTask.IsFaulted || isNewCardDataAvailableCheckTask.Result)
        {
            MatchErrorController.OpenCardDataMismatchPopup();
            yield break;
        }
        InitializeMatchMakingStopWatch();
        // Before hitting the service, confirm there is an active deck since we
        // return so quickly success/failure in the editor
        SharedSDKUtils.DeckInfo deck;
        if (!DeckValidationManager.TryGetActiveDeck(proposedMode, out deck))
        {
            SendMatchmakingEndTelemetry(MatchmakingResult.NoActiveDeck);
            onFailure?.Invoke(new ErrorResponse(42060, "no active deck"));
            yield break;
        }

        gameplayType = MatchLogic.GameplayType.Direct;
        gameMode = proposedMode;

        if (MatchErrorController.IsForcingDebugError())
        {
            onMatchCreated = null;
            matchMakingResult = MatchmakingResult.ServiceError;
            OnMatchCancelled(MatchErrorController.debugErrorResponse);
            onFailure?.Invoke(MatchErrorController.debugErrorResponse);
            yield break;
        }
        directMatchOpponent = friend;
        string cardDataVersion = ConfigManager.GetRevisionFromCachedConfig(ConfigManager.ConfigDocumentType.card_databases_manifest);
        var context = new SharedLogicUtils.source.Services.Query.Contexts.FriendDirectMatchContext()
        {
            deckID = deck.collectionID,
            sets = deck.GetSetIDs(),
            cardDatabaseConfigs = ManagerSingleton<CardDatabaseManager>.instance.cardDbConfigDocs.ToList(),
            outfitID = RainierClientSDK.Inventory.InventoryService.currentOutfit.id,
            cardDataVersion = cardDataVersion,
        };
        // Takes three callbacks: success, a failure answer and an error response. The two failure
        // paths record PlayerCancelled and ServiceError respectively, then close the overlay and
        // send end telemetry before onFailure runs.
        MatchMaker.AcceptDirectMatchInvitation(context, friend, (message) =>
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                ManagerSingleton<OverlayManager>.instance.matchmakingOverlay.OnJoinGame();
            });
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                
            });
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    onSuccess?.Invoke();
                });
        }, message =>
        {
            matchMakingResult = MatchmakingResult.PlayerCancelled;
            OnMatchCancelled(message);
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                onFailure?.Invoke(message);
            });
        }, response =>
        {
            matchMakingResult = MatchmakingResult.ServiceError;
            OnMatchCancelled(response);
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                onFailure?.Invoke(response);
            });
        });


        // As in ProposeDirectMatch, the match created later loads the versus scene.
        NetworkMatchController.onMatchCreated = null;
        NetworkMatchController.onMatchCreated += (details) =>
        {
            playerDetails = details;
            StartVersusScene(playerDetails);
        };
    }

    /// <summary>
    /// Ends timing as DirectMatchTimeout, closes the matchmaking overlay and shows the matchmake
    /// error with an empty error context. It calls the overlay directly rather than through the
    /// dispatcher.
    /// </summary>
    private static void OnDirectMatchTimeout(ErrorResponse error)
    {
        SendMatchmakingEndTelemetry(MatchmakingResult.DirectMatchTimeout);
        ManagerSingleton<OverlayManager>.instance.CloseOverlay(ManagerSingleton<OverlayManager>.instance.matchmakingOverlay);
        MatchErrorController.HandleMatchmakeError(new MatchmakeErrorContext(), error);
    }

    /// <summary>
    /// Chooses the cancel call from the stored gameplayType: direct matches cancel the proposal to
    /// directMatchOpponent, and all others leave the queue.
    /// </summary>
    public static void CancelMatchmaking()
    {
        if (gameplayType == MatchLogic.GameplayType.Direct)
        {
            RainierClientSDK.source.Matchmaking.MatchMaker.CancelDirectMatch(directMatchOpponent);
        }
        else
        {
            RainierClientSDK.source.Matchmaking.MatchMaker.RequestCancelMatchmaking();
        }
    }

    /// <summary>
    /// Expects the caller to have set matchMakingResult already. The overlay close is queued for
    /// the main thread, while telemetry is sent immediately.
    /// </summary>
    private static void OnMatchCancelled(ErrorResponse message)
    {

        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
        {
            ManagerSingleton<OverlayManager>.instance.CloseOverlay(ManagerSingleton<OverlayManager>.instance.matchmakingOverlay);
        });
        SendMatchmakingEndTelemetry(matchMakingResult);
    }

    /// <summary>
    /// Reports the overlay timeout under the direct or the normal result, then closes the overlay;
    /// an error, if one is given, is also shown to the player.
    /// </summary>
    private static void OnCancelMatchmakeTimeout(ErrorResponse error = null)
    {
        if (gameplayType == MatchLogic.GameplayType.Direct)
        {
            SendMatchmakingEndTelemetry(MatchmakingResult.DirectMatchmakingOverlayCancelledByTimeout);
        }
        else
        {
            SendMatchmakingEndTelemetry(MatchmakingResult.MatchmakingOverlayCancelledByTimeout);
        }
        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
        {
            ManagerSingleton<OverlayManager>.instance.CloseOverlay(ManagerSingleton<OverlayManager>.instance.matchmakingOverlay);
            if (error != null)
                MatchErrorController.HandleMatchmakeError(new MatchmakeErrorContext(), error);
        });
    }

    /// <summary>
    /// For direct matches the attempt ends like an overlay timeout. For queued matches the attempt
    /// is logged as ended and a new one as started, and the overlay is told to requeue instead of
    /// closing.
    /// </summary>
    private static void OnReceiveMatchCreatedTimeout(ErrorResponse error = null)
    {
        if (gameplayType == MatchLogic.GameplayType.Direct)
        {
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                SendMatchmakingEndTelemetry(MatchmakingResult.DirectMatchmakingOverlayCancelledByTimeout);
                ManagerSingleton<OverlayManager>.instance.CloseOverlay(ManagerSingleton<OverlayManager>.instance.matchmakingOverlay);
                if (error != null)
                    MatchErrorController.HandleMatchmakeError(new MatchmakeErrorContext(), error);
            });
        }
        else
        {
            UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            {
                if (error != null)
                    SendMatchMakeErrorInsight(gameplayType.ToString(), error.ToString());
                SendMatchmakingEndTelemetry(MatchmakingResult.RequeuedByTimeout);
                SendMatchmakingStartTelemetry();
                ManagerSingleton<OverlayManager>.instance.matchmakingOverlay.OnRequeue();   
            });
        }
    }


    /// <summary>
    /// Sends matchmaking-start with the account ID and the stored mode and queue type, so those
    /// fields must be set before the call.
    /// </summary>
    private static void SendMatchmakingStartTelemetry()
    {
        var eventData = new Dictionary<string, object>();
        eventData["player_id"] = ClientHandler.instance.accountID;
        eventData["deck_legality"] = gameMode.ToString();
        eventData["queue_type"] = gameplayType.ToString();
        SendTelemetry("matchmaking-start", Verbosity.Required, eventData);
    }

    /// <summary>
    /// The parameter shadows the matchMakingResult field, so each caller chooses the reported
    /// result explicitly. It stops the shared stopwatch and reports its total time.
    /// </summary>
    private static void SendMatchmakingEndTelemetry(MatchmakingResult matchMakingResult)
    {
        var eventData = new Dictionary<string, object>();
         matchMakingTimeStopwatch.Stop();
        TimeSpan ts = matchMakingTimeStopwatch.Elapsed;

        eventData["player_id"] = ClientHandler.instance.accountID;
        // Falls back to "none" when no match has been created. Otherwise it reports currentMatch,
        // which may still be the previous match during a new attempt.
        eventData["match_id"] = currentMatch?.matchID ?? "none";
        eventData["queue_type"] = gameplayType.ToString();
        eventData["deck_legality"] = gameMode.ToString();
        // Keeps up to two decimals and drops trailing zeros: 12.3456 seconds gives "12.35", and 3
        // seconds gives "3".
        eventData["time_elapsed_in_seconds"] = ts.TotalSeconds.ToString("0.##");
        eventData["matchmaking_result"] = matchMakingResult.ToString();
        SendTelemetry("matchmaking-end", Verbosity.Required, eventData);
    }

    /// <summary>
    /// The event is built on the calling thread; only the send is queued for the main thread.
    /// </summary>
    private static void SendTelemetry(string eventName, Verbosity verbosity, Dictionary<string, object> data)
    {
        TelemetryEvent eventToSend = new CustomEvent(eventName, verbosity, data);
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
            ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(eventToSend)
        );
    }

    /// <summary>
    /// Handles the SDK's match-created event, and order matters here. currentMatch must be set
    /// before currentMatchInfo can look it up, and isPlayer1 must be set before the sleeve preload,
    /// which uses it to pick each player's deck.
    /// </summary>
    private static void OnMatchCreation(string matchID, MatchCreated matchCreated)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() => { });

        currentMatch = new MatchDetails
        {
            matchID = matchCreated.matchId,
            players = matchCreated.players
        };
        // Relies on MatchService already holding info for the new match ID.
        isPlayer1 = currentMatchInfo.isPlayer1;

        currentMatchInfo.isUnityPlayer = true;

        UnityMainThreadDispatcher.Instance().Enqueue(PreLoadCardSleeveBundles);

        // The stored callback is checked now but invoked later on the main thread, with the
        // players of currentMatch at that time.
        if (onMatchCreated != null)
            UnityMainThreadDispatcher.Instance().Enqueue(() => { onMatchCreated(currentMatch.players); });

        UnityMainThreadDispatcher.Instance().Enqueue(ManagerSingleton<OverlayManager>.instance.matchmakingOverlay.MatchCreated);
        // Runs with MatchFound after currentMatch is set, so the event carries the new match ID.
        SendMatchmakingEndTelemetry(MatchmakingResult.MatchFound);
    }

    /// <summary>
    /// Answers the server's ready-up for the current match right away on the calling thread.
    /// Ready-ups for other matches are ignored.
    /// </summary>
    private static void OnReceiveMatchReadyUp(string gameID, string matchID)
    {
        if (currentMatchID.Equals(matchID))
        {
           RainierClientSDK.MatchUserOperations.MatchReadyUp(matchID);
        }
    }

    /// <summary>
    /// Like the handlers below, it drops events for any match other than the current one and queues
    /// the rest for the main thread in the order they arrive.
    /// </summary>
    private static void OnMatchOperationResult(string matchID, MatchLogic.MatchOperationResult operationResult, List<MatchLogic.ActionModification> actionModifications)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
                MatchNetworkParser.QueueNetworkOperation(operationResult, actionModifications));
        }
    }

    private static void OnChangeBoardState(string matchID, MatchLogic.MatchBoard boardState)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => MatchNetworkParser.ParseBoard(boardState));
        }
    }

    /// <summary>
    /// Passes saved board state for the current match to TestSetBoardState.
    /// </summary>
    private static void OnSaveStateString(string matchID, object[] info)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => ManagerSingleton<TestSetBoardState>.instance.SetState(info));
        }
    }

    /// <summary>
    /// Forwards operation strings for the current match to OperationSaver; Initialize subscribes
    /// this to receiveSaveOperationString.
    /// </summary>
    private static void OnSaveOperationString(string matchID, string[] info)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => ManagerSingleton<OperationSaver>.instance.SetOperation(info));
        }
    }

    /// <summary>
    /// deckCounts is passed unchanged to MatchNetworkParser.
    /// </summary>
    private static void OnUpdateCardCount(string matchID, int[] deckCounts)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => MatchNetworkParser.UpdateCardCount(deckCounts));
        }
    }

    private static void OnPlayerSelection(string matchID, MatchLogic.PlayerSelection playerSelection)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => MatchNetworkParser.OnInputRequested(playerSelection));
        }
    }

    private static void OnOpponentSelection(string matchID, MatchLogic.OpponentSelectionInfo variableSelectionSettings)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => MatchNetworkParser.OnOpponentInputRequested(variableSelectionSettings));
        }
    }

    /// <summary>
    /// Null arguments become empty strings. The insight reports currentMatchID rather than the
    /// incoming ID, and end telemetry is sent as ServiceError, so the stopwatch must exist.
    /// </summary>
    private static void OnMatchError(string matchID, string error)
    {
        matchID = matchID ?? "";
        error = error ?? "";

        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
        {
            SendMatchErrorInsight(error, currentMatchID);
        });
        SendMatchmakingEndTelemetry(MatchmakingResult.ServiceError);
    }

    /// <summary>
    /// Adds the event to the New Relic post queue, then asks for the queue to be posted.
    /// </summary>
    private static void SendInsightsEvent(IInsightsEvent insightsEvent)
    {
        ManagerSingleton<NewRelicManager>.instance.api.AddToPostQueue(insightsEvent);
        ManagerSingleton<NewRelicManager>.instance.api.SendPostQueueYield();
    }

    private static void SendMatchErrorInsight(string error, string matchID)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(MatchErrorEvent).Add(MessageEventKey, error).Add(MatchIDEventKey, matchID));
    }

    private static void SendVersusScreenStartSuccessInsight(MatchLogic.GameplayType gameplayType, string matchID)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(VersusScreenStartSuccessEvent).Add(MatchModeEventKey, gameplayType.ToString()).Add(MatchIDEventKey, matchID));
    }

    private static void SendMatchStartSuccessInsight(MatchLogic.GameplayType gameplayType, string matchID)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(MatchStartSuccessEvent).Add(MatchModeEventKey, gameplayType.ToString()).Add(MatchIDEventKey, matchID));
    }

    /// <summary>
    /// Used for join failures. SendMatchFailedErrorInsight sends the same event name with the
    /// current match ID added.
    /// </summary>
    public static void SendMatchMakeErrorInsight(string mode, string error)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(MatchMakeErrorEvent).Add(MessageEventKey, error).Add(MatchModeEventKey, mode));
    }

    public static void SendMatchFailedErrorInsight(string mode, string error)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(MatchMakeErrorEvent).Add(MessageEventKey, error).Add(MatchModeEventKey, mode).Add(MatchIDEventKey, currentMatchID));
    }

    public static void SendMatchMakeSuccessInsight(string mode)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(MatchMakeSuccessEvent).Add(MatchModeEventKey, mode).Add(MatchIDEventKey, currentMatchID));
    }

    public static void SendMatchMakeStartInsight(string mode)
    {
        SendInsightsEvent(InsightsEvent.GetSESEvent(MatchMakeStartEvent).Add(MatchModeEventKey, mode));
    }

    /// <summary>
    /// Not filtered by match ID: every emote received is played by AvatarManager on the main
    /// thread.
    /// </summary>
    private static void OnReceiveEmote(string emoteName)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() => ManagerSingleton<AvatarManager>.instance.PlayEmote(emoteName));
    }

    private static void OnMessageSent(string matchID, string messageString, SharedSDKUtils.MessageType messageType)
    {
        if (currentMatchID.Equals(matchID))
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() => MatchNetworkParser.MessageSent(messageString, messageType));
        }
    }

    /// <summary>
    /// The local player's entity sits at A2 when isPlayer1 is true and at B2 otherwise, and the
    /// opponent takes the other position. Only the first entity at that position is used, so that
    /// list must not be empty. Example: isPlayer1 false with OPPONENT gives A2.
    /// </summary>
    public static string GetPlayerEntityID(PlayerID playerType)
    {
        if (playerType == PlayerID.LOCAL)
        {
            if (!isPlayer1)
                return currentMatchInfo.GetMatchEntities(MatchLogic.BoardPos.B2)[0].entityID;
            return currentMatchInfo.GetMatchEntities(MatchLogic.BoardPos.A2)[0].entityID;
        }
        if (isPlayer1)
            return currentMatchInfo.GetMatchEntities(MatchLogic.BoardPos.B2)[0].entityID;
        return currentMatchInfo.GetMatchEntities(MatchLogic.BoardPos.A2)[0].entityID;
    }


    /// <summary>
    /// True when checkPlayer1 matches isPlayer1; for example, with isPlayer1 false, passing false
    /// returns true.
    /// </summary>
    public static bool CompareLocalPlayer(bool checkPlayer1)
    {
        return (isPlayer1 && checkPlayer1) || (!isPlayer1 && !checkPlayer1);
    }

    /// <summary>
    /// Maps a player-1 flag to LOCAL or OPPONENT. With isPlayer1 true, passing true gives LOCAL and
    /// passing false gives OPPONENT.
    /// </summary>
    public static PlayerID GetPlayerIdFromIsPlayer1(bool isPlayer1)
    {
        return CompareLocalPlayer(isPlayer1) ? PlayerID.LOCAL : PlayerID.OPPONENT;
    }

    /// <summary>
    /// Returns the player id owning the entity, or UNKNOWN if it is not found in the card infos
    /// </summary>
    public static PlayerID GetPlayerIdFromEntity(string entityId)
    {
        // Card info is looked up by entity ID; an unknown entity returns null and maps to UNKNOWN.
        var info = RainierClientSDK.CardInfo.Get(entityId);

        if(info != null)
            return GetPlayerIdFromIsPlayer1(info.isPlayer1);
        return PlayerID.UNKNOWN;
    }

    /// <summary>
    /// Stores the players and starts the versus-scene coroutine, returning before the scene has
    /// loaded.
    /// </summary>
    public static void StartVersusScene(PlayerDetails[] details)
    {
        playerDetails = details;

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadVersusScene());
    }

    /// <summary>
    /// Freezes the avatar cameras and sets intro lighting before the versus group loads additively.
    /// Once the scene is in, it switches to full-body view and resumes the cameras.
    /// </summary>
    private static IEnumerator LoadVersusScene()
    {
        ManagerSingleton<AvatarManager>.instance.PauseAvatarCameras();
        ManagerSingleton<AvatarManager>.instance.ParentAvatars();

        ManagerSingleton<RainierAudio>.instance.SetAmbientEvolveParamTimer(RainierAudioParam.EvolveOrTimerParam.Neither);
        ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimerToAmbient();

        ManagerSingleton<AvatarManager>.instance.LoadLighting(false, AvatarLighting.BattleIntro);
        ManagerSingleton<AvatarManager>.instance.LoadLighting(true, AvatarLighting.BattleIntro);

        yield return SceneLoad.Instance.LoadSceneAdditiveAsync(GameManager.IsLandscapeAspectRatio() ? "VersusScreenGroup_L" : "VersusScreenGroup");

        // Waits one more frame after the load before changing the avatar view.
        yield return null;

        ManagerSingleton<AvatarManager>.instance.SetAvatarViewMode(AvatarCameraViewMode.FullBody);
        ManagerSingleton<AvatarManager>.instance.ResumeAvatarCameras(false);

        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
        {
            SendVersusScreenStartSuccessInsight(gameplayType, currentMatchID);
        });
    }

    /// <summary>
    /// Starts the coroutine and returns at once; StartGame runs only when the fade finishes.
    /// </summary>
    public static void StartMatch(bool instant)
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadMatchScene(instant));
    }

    private static IEnumerator LoadMatchScene(bool instant)
    {
        ManagerSingleton<AvatarManager>.instance.PauseAvatarCameras();
        ManagerSingleton<AvatarManager>.instance.ParentAvatars();

        ManagerSingleton<AvatarManager>.instance.LoadLighting(false, AvatarLighting.Match);
        ManagerSingleton<AvatarManager>.instance.LoadLighting(true, AvatarLighting.Match);

        ManagerSingleton<AvatarManager>.instance.SetAvatarViewMode(AvatarCameraViewMode.Head);

        ManagerSingleton<RainierAudio>.instance.SetAmbientEvolveParamTimer(RainierAudioParam.EvolveOrTimerParam.Neither);
        ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimerToAmbient();

        bool landscape = GameManager.IsLandscapeAspectRatio();

        // currentMatch must exist here. The orientation is stored on it before StartGame receives
        // it.
        currentMatch.matchOrientation = landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;

        // The instant path loads the match scene inside the fade; the other path first unloads the
        // versus group inside the fade, then loads the match scene.
        if (instant)
            ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(
                TransitionType.FadeInOut,
                LoadMatchSceneAndResumeAvatars(landscape), 0.1f, 0.1f);
        else
        {
            ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(
                TransitionType.FadeInOut,
                UnloadVersusAndLoadMatchScene(landscape), 0.1f, 0.1f);

            // Only the non-instant path sets the background loading priority to Normal.
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
        }

        // Waits until the fade and its scene work finish before starting the game.
        while (ManagerSingleton<TransitionManager>.instance.InTransition())
        {
            yield return null;
        }

        MonoSingleton<MatchManager>.instance.StartGame(currentMatch);

        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
        {
            SendMatchStartSuccessInsight(gameplayType, currentMatchID);
        });
    }

    /// <summary>
    /// The versus scene name must match the one LoadVersusScene loaded, so the same landscape
    /// choice picks both names.
    /// </summary>
    static IEnumerator UnloadVersusAndLoadMatchScene(bool isLandscape)
    {
        yield return SceneLoad.Instance.UnloadSceneAsync(isLandscape ? "VersusScreenGroup_L" : "VersusScreenGroup");
        yield return LoadMatchSceneAndResumeAvatars(isLandscape);
    }

    /// <summary>
    /// The cameras resume only after the match scene has loaded.
    /// </summary>
    static IEnumerator LoadMatchSceneAndResumeAvatars(bool isLandscape)
    {
        yield return SceneLoad.Instance.LoadSceneAsync(isLandscape ? "Match_Landscape" : "Match");

        ManagerSingleton<AvatarManager>.instance.ResumeAvatarCameras(true);
    }

    /// <summary>
    /// Like StartMatch, but with no versus scene. currentMatch must already be set, since its
    /// orientation is written.
    /// </summary>
    public static void StartOfflineMatch()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadOfflineMatchScene());
    }

    static IEnumerator LoadOfflineMatchScene()
    {
        ManagerSingleton<AvatarManager>.instance.PauseAvatarCameras();
        ManagerSingleton<AvatarManager>.instance.ParentAvatars();

        ManagerSingleton<AvatarManager>.instance.LoadLighting(true, AvatarLighting.Match);
        ManagerSingleton<AvatarManager>.instance.SetAvatarViewMode(AvatarCameraViewMode.Head);
        ManagerSingleton<AvatarManager>.instance.ResumeAvatarCameras(true);
        bool landscape = GameManager.IsLandscapeAspectRatio();
        currentMatch.matchOrientation = landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;

        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.ToBattleFromFrontEnd);
        // Music switches to the battle transition now and to versus music five seconds later,
        // regardless of how far the scene load has got.
        AnywhereCoroutine.Instance.YieldForSeconds(5f, true).ThenExecute(Command.Obtain(delegate ()
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.VersusMusic);
        }));

        ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(
                TransitionType.FadeInOut,
                SceneLoad.Instance.LoadSceneAsync(landscape ? "Match_Landscape" : "Match"), 0.1f, 0.1f);

        while (ManagerSingleton<TransitionManager>.instance.InTransition())
        {
            yield return null;
        }

        // Runs only after the transition ends, like the online path.
        MonoSingleton<MatchManager>.instance.StartGame(currentMatch);
    }

    /// <summary>
    /// Names are cut at the first '{', so "Player{7}" shows as "Player", and a name without '{' is
    /// returned whole. Without a match, placeholder names are returned, and any non-local id counts
    /// as the opponent.
    /// </summary>
    public static string GetPlayerName(PlayerID pid)
    {

        if (currentMatchInfo != null)
        {
            switch (pid)
            {
                case PlayerID.LOCAL:
                    return currentMatchInfo.myPlayerInfo.details.playerName.Split('{')[0];
                case PlayerID.OPPONENT:
                    return currentMatchInfo.opPlayerInfo.details.playerName.Split('{')[0];
                default:
                    return "Unknown";
            }
        }
      
        return pid == PlayerID.LOCAL ?"(NO MATCH)Player" : "(NO MATCH)Opponent" ;   
    }
    /// <summary>
    /// Any id other than LOCAL returns the opponent's info, and currentMatchInfo must not be null.
    /// </summary>
    public static PlayerInfo GetPlayerInfo(PlayerID id)
    {
        return id == PlayerID.LOCAL ? currentMatchInfo.myPlayerInfo : currentMatchInfo.opPlayerInfo;
    }

    /// <summary>
    /// Index 0 of players is player 1, so the local deck is index 0 when isPlayer1 is true and
    /// index 1 otherwise. Both sleeve names are kept for the card backs, and their bundles are
    /// preloaded with keepAlive under the "Sleeve" key.
    /// </summary>
    private static void PreLoadCardSleeveBundles()
    {
        var myDeck = currentMatch.players[isPlayer1 ? 0 : 1].deckInfo;
        var opponentDeck = currentMatch.players[isPlayer1 ? 1 : 0].deckInfo;

        playerCardBackName = myDeck.sleeve;
        opponentCardBackName = opponentDeck.sleeve;

        LANNOLIX.AssetBundleSystem.AssetBundleManager.LoadParams loadParamsPlayer = new LANNOLIX.AssetBundleSystem.AssetBundleManager.LoadParams();
        loadParamsPlayer.bundleName = playerCardBackName;
        loadParamsPlayer.keepAlive = true;
        loadParamsPlayer.bundleKey = "Sleeve";

        LANNOLIX.AssetBundleSystem.AssetBundleManager.LoadParams loadParamsOp = new LANNOLIX.AssetBundleSystem.AssetBundleManager.LoadParams();
        loadParamsOp.bundleName = opponentCardBackName;
        loadParamsOp.keepAlive = true;
        loadParamsOp.bundleKey = "Sleeve";

        // The flag passed is true for the local player's sleeve and false for the opponent's.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ManagerSingleton<ResourceManager>.instance.PreloadSleeves(loadParamsPlayer, true));
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ManagerSingleton<ResourceManager>.instance.PreloadSleeves(loadParamsOp, false));
    }

    /// <summary>
    /// Errors from the deck last-played update in SendEnterMatchmaking end here and are not acted
    /// on.
    /// </summary>
    static void OnInventoryServiceError(ErrorResponse response)
    {
    }
}

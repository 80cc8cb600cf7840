/*
 * Turns server match results and board snapshots into a FIFO queue of client-side operations,
 * mostly animations, and runs them one at a time. Network results are first buffered in
 * QueuedActions. ParseQueuedOperations then brackets each result between two StartEndCapOperation
 * entries and maps each modification to a typed operation, inserting CardActionOperation
 * boundaries whenever the originating card changes. Update starts the next queued operation only
 * when none is current and the MatchManager op lock is free. OnOperationComplete clears the
 * current slot and fires the completion callbacks. All state is static and survives between
 * matches until ResetCachedStaticElements clears it.
 */
using CardDatabase.DataAccess;
using MatchLogic;
using Platform.Sdk;
using RainierClientSDK;
using RainierCompendium;
using LANNOLIX.Coroutines;
using LANNOLIX.NetworkSystem;
using LANNOLIXEventDispatchAPI;
using LANNOLIXLocalizationAPIWrapper;
using LANNOLIXAssetBundleSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telemetry;
using UnityEngine;
using UnityEngine.Events;
using LANNOLIX.NewRelic;

public class MatchNetworkParser : MatchComponent
{
    /// <summary>
    /// Event name for New Relic error events, used both for per-modification parse failures and for
    /// failed message sends.
    /// </summary>
    private const string NRE_MATCH_ERROR = "MatchError";
    /// <summary>
    /// Seconds ForceMatchLossAfterConcedeTimeout waits for an end-game result before it forces a
    /// defeat screen.
    /// </summary>
    private const float MaxWaitForServerResponseAfterConceding = 5.0f;

    //Interrupt Event
    public static UnityAction<bool> matchOperationInterrupt;

    //UnlimitedInput update event
    public static UnityAction unlimitedInputUpdate;

    private static Coroutine opponentTimeoutCoroutine;

    //Types of mods that are known to not be tied to an action and should not start a ActionEffect boundary
    private static readonly List<Type> ModTypesExcludedFromActionBoundaryCheck = new List<Type>()
    {
        //MetaData changes are fired during turn changes etc. Doesn't make sense to attach them to an action.
        typeof(SetMetaDataModification),
    };




    /// <summary>
    /// Tracks the operation ID being parsed and the action+entity keys already announced in it, so
    /// a repeated action within one operation gets the short CardActionOperation without a database
    /// row.
    /// </summary>
    public class CurrentOperationInfo
    {
        public string operationID = "";
        public List<string> actionsList = new List<string>();
    }
    /// <summary>
    /// Pending operations; Update removes one at a time, so the queue never contains the running
    /// operation.
    /// </summary>
    private static Queue<MatchOperation> processingOperations = new Queue<MatchOperation>();
    /// <summary>
    /// Non-null while an operation runs; it blocks Update from starting another and is matched by
    /// reference in OnOperationComplete.
    /// </summary>
    private static MatchOperation currentOperation = null;
    private static CurrentOperationInfo currentOperationInfo = new CurrentOperationInfo();
    /// <summary>
    /// True from OnInputRequested until the next non-update result is parsed; while true,
    /// input-update results are swallowed instead of queued.
    /// </summary>
    private static bool inMatchInput = false;
    private static bool keepOpenThroughFlaggedInterrupts = false;
    /// <summary>
    /// Entity ID of the card whose action boundary is open; empty means none is open. Closing it
    /// enqueues a CardActionOperation with false and resets it to empty.
    /// </summary>
    private static string ActionEntity = "";

    private static List<Tuple<MatchOperationResult, List<ActionModification>>> QueuedActions = new List<Tuple<MatchOperationResult, List<ActionModification>>>();
    /// <summary>
    /// Set when a concede wait starts and cleared by MarkEndGameOperationReceived or a reset; still
    /// being set after the wait triggers the forced defeat.
    /// </summary>
    private static bool awaitingConcedeResponse = false;

    /// <summary>
    /// Receives the finished operation and the next queued one (peeked, not removed); fired only
    /// when the queue is non-empty.
    /// </summary>
    public static System.Action<MatchOperation, MatchOperation> onOperationComplete;
    /// <summary>
    /// Fired instead of onOperationComplete when the finished operation leaves the queue empty.
    /// </summary>
    public static System.Action onOperationBatchComplete;

    public static void MarkEndGameOperationReceived()
    {
        // Clearing this stops a running ForceMatchLossAfterConcedeTimeout from forcing a defeat
        // when its wait ends.
        awaitingConcedeResponse = false;
    }

    private static bool DidCardMoveFromPrizeToHand(CardInfo card)
    {
        // Lets a card just drawn from the prizes into the hand skip opening an action boundary,
        // like a card still in the prizes.
        return MatchUtils.IsHand(card.currentPos) && MatchUtils.IsPrize(card.previousPos);
    }

    private void Update()
    {
        // Both the empty current slot and a free op lock are required, so operations run strictly
        // one after another and pause while something else holds the lock.
        if (currentOperation == null && processingOperations.Count > 0 && MonoSingleton<MatchManager>.instance && !MonoSingleton<MatchManager>.instance.OpLock.IsLocked())
        {
            ProcessNextOperation();
        }
    }

    private void ProcessNextOperation()
    {
        // The opponent notification is hidden before every operation starts, not only at input
        // operations.
        HideOpponentNotification();
        currentOperation = processingOperations.Dequeue();
        currentOperation.Run(this);
    }

    //This is NOT to be used to determine if there is a operation running! This may return 0 while multiple operations are ocurring.
    public static int GetProcessingQueueCount()
    {
        return processingOperations.Count;
    }




    public static void OnInputRequested(PlayerSelection playerSelection)
    {
        //We are receiving a PlayerSelection and collection of results to make the next choice.
        matchOperationInterrupt = null;
        // Pending interrupt and update subscribers from any earlier input are dropped before the
        // new input is queued.
        unlimitedInputUpdate = null;
        keepOpenThroughFlaggedInterrupts = playerSelection.KeepOpenThroughFlaggedInterrupts;
        MatchAction action = NetworkMatchController.currentMatchInfo.GetAction(playerSelection.originActionRefID);
        inMatchInput = true;
        // Enqueued rather than run, so the input prompt waits until every earlier queued animation
        // has finished.
        processingOperations.Enqueue(new InputRequestOperation(playerSelection));

    }



    // This called when a message is received that the opponent is able to respond to. but we won't get an associated response yet
    public static void OnOpponentInputRequested(OpponentSelectionInfo opponentSelectionInfo)
    {
        MatchAction action = NetworkMatchController.currentMatchInfo.GetAction(opponentSelectionInfo.originActionRefID);
        // Queued behind any pending operations, like local input requests.
        processingOperations.Enqueue(new OpInputRequestOperation(opponentSelectionInfo));
    }

    public static void OnOperationComplete(MatchOperation operation)
    {
        // Completions from anything other than the operation Update started are ignored, so a
        // stale or cancelled operation cannot free the slot for the next one.
        if (operation != currentOperation)
        {
            return;
        }
        currentOperation = null;

        if (processingOperations.Count > 0)
        {
            // Peek leaves the next operation in the queue; Update still dequeues it on the next
            // frame.
            onOperationComplete?.Invoke(operation, processingOperations.Peek());
        }
        else
        {
            onOperationBatchComplete?.Invoke();
        }
    }

    public static void QueueOperation(MatchOperation op)
    {
        // External operations go to the back of the same queue, after any network operations
        // already parsed.
        processingOperations.Enqueue(op);
    }

    /// <summary>
    /// Queues up all of the modifications for processing in the client
    /// </summary>
    /// <param name="operation">The operation provided</param>
    /// <param name="actionModifications">All of the actions needed</param>
    public static void QueueNetworkOperation(MatchOperationResult operation, List<ActionModification> actionModifications)
    {
        // Results are buffered first; if no MatchManager exists yet, they stay here until
        // ParseQueuedOperations runs again.
        QueuedActions.Add(new Tuple<MatchOperationResult, List<ActionModification>>(operation, actionModifications));

        if (MonoSingleton<MatchManager>.instance)
        {
            ParseQueuedOperations();
        }
    }

    /// <summary>
    /// Drains every buffered result in arrival order. Each result becomes: start cap, boundary and
    /// modification operations, an optional closing boundary, then end cap. Along the way it ends
    /// input mode, fires the pending interrupt and stops the turn timer.
    /// </summary>
    public static void ParseQueuedOperations()
    {
        while (QueuedActions.Count != 0)
        {
            // The first buffered result received while the manager still waits for readiness marks
            // the match ready.
            if (MonoSingleton<MatchManager>.instance._waitingForReady)
            {
                MonoSingleton<MatchManager>.instance.MatchIsReady();
            }

            MatchOperationResult operation = QueuedActions[0].Item1;
            // Removed before parsing, so each result is handled exactly once.
            QueuedActions.RemoveAt(0);

            // If Input is running receive only unlimitedInputUpdates and dispose
            if (operation.isInputUpdate && inMatchInput)
            {
                unlimitedInputUpdate?.Invoke();
                // An input update skips the end caps and the timer restart entirely.
                continue;
            }
            inMatchInput = false;
            unlimitedInputUpdate = null;
            // Opening cap; the matching closing cap is enqueued after all of this result's
            // modification operations.
            processingOperations.Enqueue(new StartEndCapOperation(operation, true));

            RainierClientSDK.MatchInfo myMatchInfo = NetworkMatchController.currentMatchInfo;

            MatchLogic.MatchAction action = myMatchInfo.GetAction(operation.playerOperation.actionGuid);

            // The timer stays stopped unless the final check in this loop restarts it.
            MonoSingleton<MatchManager>.instance.actionTimer.StopTimer();

            // Example: keep-open true and doesNotInterruptSelection true gives true; any other
            // pair gives false.
            bool interruptEvenFlagged = keepOpenThroughFlaggedInterrupts && operation.doesNotInterruptSelection;
            matchOperationInterrupt?.Invoke(interruptEvenFlagged);
            matchOperationInterrupt = null;
            keepOpenThroughFlaggedInterrupts = false;

            // The null-conditional with == true treats a missing list like an empty one.
            if (operation.completedSelections?.Any() == true)
            {
                FlagUpcomingSelectionsForBypass(operation.completedSelections);
            }

            //If the operation is new or changing refresh the Input Validator Cache.
            if (currentOperationInfo.operationID != operation.operationID)
            {
                currentOperationInfo.operationID = operation.operationID;
                // Clearing the keys makes the first modification of each action in a new operation
                // produce a full CardActionOperation with its database row again.
                currentOperationInfo.actionsList.Clear();
            }
            string actionTaken = "";
            bool firstMod = true;
            foreach (ActionModification mod in operation.actionModifications)
            {
                MatchLogic.MatchAction deltaAction = myMatchInfo.GetAction(mod.actionGUID);
                // Each modification has its own try block, so one failing modification is logged
                // and reported while the rest are still queued.
                try
                {
                    if (deltaAction == null)
                    {
                        actionTaken += "Add DeltaMod:[" + mod.GetType() + "] from ActionID:[" + mod.actionGUID + "]\n";
                    }
                    else
                    {
                        actionTaken += "Add DeltaMod:[" + mod.GetType() + "] from ActionName:[" + deltaAction.actionName + "]\n";
                        if (firstMod)
                        {
                            firstMod = false;
                        }
                    }



                    CardInfo actionEntityCheck;

                    // A boundary is considered only when the origin entity differs from the open
                    // one. For example, origins A, A, B open A once, then close A and open B.
                    // Excluded types such as metadata changes never move the boundary.
                    if (ActionEntity != mod.actionOriginEntityID && !IsModExcludedFromActionBoundaryCheck(mod))
                    {
                        actionEntityCheck = CardInfo.Get(mod.actionOriginEntityID);
                        // && binds tighter than ||: an unknown origin card always qualifies; a
                        // known one qualifies only if it is not in the prizes and did not just
                        // move from prize to hand. A card that does not qualify leaves
                        // ActionEntity unchanged.
                        if (actionEntityCheck == null || !MatchUtils.IsPrize(actionEntityCheck.currentPos) && !DidCardMoveFromPrizeToHand(actionEntityCheck))
                        {
                            if (deltaAction == null && actionEntityCheck != null)
                            {
                                // Falls back to the card's own action list when the match info
                                // does not know the GUID.
                                deltaAction = actionEntityCheck.GetActionByGUID(mod.actionGUID);
                            }
                            StartNewModificationCardPlacement(operation, mod, deltaAction);
                        }
                    }


                    // Maps each modification type to its operation, in modification order. Trigger
                    // creation and any unlisted type produce no operation.
                    switch (mod)
                    {
                        case AttachCardsModification attachCardMod:
                            processingOperations.Enqueue(new AttachCardOperation(operation, attachCardMod));
                            break;
                        case ApplyDamageModification applyDamageMod:
                            processingOperations.Enqueue(new ApplyDamageOperation(operation, applyDamageMod));
                            break;
                        case EvolveModification evolveMod:
                            processingOperations.Enqueue(new EvolveOperation(operation, evolveMod));
                            break;
                        case HealModification healMod:
                            processingOperations.Enqueue(new HealOperation(operation, healMod));
                            break;
                        case KnockOutModification koMod:
                            processingOperations.Enqueue(new KOActionOperation(operation, koMod));
                            break;
                        case ApplyStatusEffectModification statusEffectMod:
                            processingOperations.Enqueue(new StatusEffectOperation(operation, statusEffectMod));
                            break;
                        case RemoveStatusEffectModification removeStatusEffectMod:
                            processingOperations.Enqueue(new StatusEffectOperation(operation, removeStatusEffectMod));
                            break;
                        case CoinFlipModification coinFlipMod:
                            processingOperations.Enqueue(new CoinFlipOperation(operation, coinFlipMod));
                            break;
                        case MoveDCModification moveDCMod:
                            processingOperations.Enqueue(new ApplyDCOperation(operation, moveDCMod));
                            break;
                        case CreateTriggerModification _:
                            break;
                        case CreateUITriggerModification uiTriggerMod:
                            processingOperations.Enqueue(new ClientUiTriggerOperation(operation, uiTriggerMod));
                            break;
                        case EndGameModification endGameMod:
                            processingOperations.Enqueue(new EndGameOperation(operation, endGameMod));
                            break;
                        case ShuffleCardsModification shuffleCardMod:
                            processingOperations.Enqueue(new ShuffleOperation(operation, shuffleCardMod));
                            break;
                        case UpdateDurationModification updateDurationMod:
                            processingOperations.Enqueue(new UpdateDurationOperation(operation, updateDurationMod));
                            break;
                        case MoveCardsModification moveCardMod:
                            processingOperations.Enqueue(new MoveCardOperation(operation, moveCardMod));
                            break;
                        case SetMetaDataModification setMetaDataMod:
                            processingOperations.Enqueue(new SetMetaDataOperation(operation, setMetaDataMod));
                            break;
                        case RevealCardsModification revealMod:
                            processingOperations.Enqueue(new RevealOperation(operation, revealMod));
                            break;
                        case SwapCardsModification swapMod:
                            processingOperations.Enqueue(new SwapCardsOperation(operation, swapMod));
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Reports the action name when it was resolved, else the raw GUID.
                    string actionid = mod.actionGUID;
                    if (deltaAction != null)
                    {
                        actionid = deltaAction.actionName;
                    }
                    Debug.LogException(e);
                    ManagerSingleton<NewRelicManager>.instance.api.Post(InsightsEvent.GetSESEvent(NRE_MATCH_ERROR)
                        .Add("message", "ParseQueuedOperations.AddMod")
                        .Add("stackTrace", e.StackTrace)
                        .Add("matchID", operation.playerOperation.matchID)
                        .Add("actionID", actionid)
                        .Add("ModType", mod.GetType().ToString()));
                }
            }


            // Block done loading cards back to original position
            if (operation.operationStatus == MatchLogic.OperationStatus.OPERATION_SUCCESS)
            {
                // A successful result closes any open boundary. A failed result leaves
                // ActionEntity set, so the boundary carries over into the next result.
                if (!string.IsNullOrEmpty(ActionEntity))
                {
                    processingOperations.Enqueue(new CardActionOperation(operation, false, ActionEntity));
                    ActionEntity = "";
                }
                // Both players' board status indicators are refreshed once per successful result,
                // when it is parsed rather than when its animations play.
                MonoSingleton<MatchManager>.instance.MatchInfoSidebar.Local.BoardStatusIndicator.UpdateBoardStatus();
                MonoSingleton<MatchManager>.instance.MatchInfoSidebar.Oppo.BoardStatusIndicator.UpdateBoardStatus();

                // The status-effects overlay is refreshed only if it exists and is open.
                if (MonoSingleton<MatchManager>.instance.StatusEffectsOverlay != null
                    && MonoSingleton<MatchManager>.instance.StatusEffectsOverlay.isOpen == true)
                {
                    MonoSingleton<MatchManager>.instance.StatusEffectsOverlay.RefreshDisplayedStatusEffects();
                }
            }

            processingOperations.Enqueue(new StartEndCapOperation(operation, false));

            // The turn timer restarts only after the last buffered result, only if that result
            // succeeded, and only if the turn can be ended.
            if (QueuedActions.Count == 0 && operation.operationStatus == MatchLogic.OperationStatus.OPERATION_SUCCESS && NetworkMatchController.currentMatchInfo.canEndTurn)
            {
                MonoSingleton<MatchManager>.instance.actionTimer.StartTimer(TurnDurationTimeOut, TurnDurationTimeOutImmediate);
            }
        } // End of While

    }

    private static void FlagUpcomingSelectionsForBypass(List<string> completedSelectionIDs)
    {
        // The running input operation is flagged only if it has not started yet; once running, it
        // is left alone.
        if (currentOperation is InputRequestOperation selection && !selection.IsRunning && completedSelectionIDs.Contains(selection.SelectionID))
        {
            selection.WasInterruptedBeforeRunning = true;
        }

        // OfType enumerates the queue without removing anything, so flagged operations keep their
        // place and learn at run time that their selection already completed.
        foreach (var opInQueue in processingOperations.OfType<InputRequestOperation>())
        {
            if (completedSelectionIDs.Contains(opInQueue.SelectionID))
            {
                opInQueue.WasInterruptedBeforeRunning = true;
            }
        }
    }


    /// <summary>
    /// Returns true if modification of given class is explicitly excluded from the action effect start / end evaluation, false otherwise.
    /// </summary>
    private static bool IsModExcludedFromActionBoundaryCheck(ActionModification mod)
    {
        var modType = mod.GetType();
        foreach (System.Type excludedType in ModTypesExcludedFromActionBoundaryCheck)
        {
            if (excludedType.IsAssignableFrom(modType))
            {
                return true;
            }
        }
        return false;
    }




    /// <summary>
    /// Closes the open boundary at the new modification's origin position, then opens one for the
    /// new origin card. The first time an action+entity key is seen in this operation, it looks up
    /// the action's database row. If the origin card is unknown, nothing is opened, but
    /// ActionEntity is still set, so the next close enqueues an operation for that ID.
    /// </summary>
    public static void StartNewModificationCardPlacement(MatchOperationResult operation, ActionModification mod, MatchAction matchAction)
    {
        if (!string.IsNullOrEmpty(ActionEntity))
        {
            processingOperations.Enqueue(new CardActionOperation(operation, false, ActionEntity, mod.actionOriginBoardPos, mod.actionOriginIndex));
            ActionEntity = "";
        }
        CardInfo originCard = CardInfo.Get(mod.actionOriginEntityID);
        if (originCard != null)
        {
            // The key is the plain concatenation of action GUID and entity ID, for example "g1"
            // and "e7" give "g1e7".
            if (currentOperationInfo.actionsList.Contains(mod.actionGUID + mod.actionOriginEntityID))
            {
                processingOperations.Enqueue(new CardActionOperation(operation, true, mod.actionOriginEntityID, mod.actionOriginBoardPos, mod.actionOriginIndex));
            }
            else
            {
                currentOperationInfo.actionsList.Add(mod.actionGUID + mod.actionOriginEntityID);

                CardDatabase.DataAccess.CardActionDataRow actionDataRow = null;
                // A non-numeric or missing actionSourceID leaves the row null, and the operation
                // is queued without it.
                if (matchAction != null && int.TryParse(matchAction.actionSourceID, out var actionSourceId))
                {
                    actionDataRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetActionFromDatabase(actionSourceId);
                }

                processingOperations.Enqueue(new CardActionOperation(operation, true, mod.actionOriginEntityID, mod.actionOriginBoardPos, mod.actionOriginIndex, actionDataRow));
            }
        }
        ActionEntity = mod.actionOriginEntityID;
    }


    /// <summary>
    /// Timer callback: it ends the turn only while the local player still has match time left.
    /// </summary>
    public static void TurnDurationTimeOut()
    {
        // check whether players still have turn duration and whether they currently have the turn
        var localPlayerInfo = NetworkMatchController.currentMatchInfo.myPlayerInfo;
        if (localPlayerInfo.HasTimeLeftInMatch())
        {
            MatchUserOperations.EndTurn("");
        }
    }

    public static void TurnDurationTimeOutImmediate()
    {
        // Immediate timeout callback: it disables every action sender, returns dragged cards to
        // the hand and cancels any open confirmation.
        foreach (IServerActionSenderController actionSender in MonoSingleton<MatchManager>.instance.GetActionSenderControllers())
        {
            actionSender.SetSenderInteractability(false);
        }
        MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand.RecallDraggedCards();
        MonoSingleton<MatchManager>.instance.Confirm.AutoCancelConfirmation();
    }

    /// <summary>
    /// Sets the waiting flag, waits the concede timeout unless skipTimer is true, and shows
    /// abbreviated defeat results and updates stats if no end-game result cleared the flag
    /// meanwhile.
    /// </summary>
    public static IEnumerator ForceMatchLossAfterConcedeTimeout(bool skipTimer = false)
    {
        awaitingConcedeResponse = true;

        // Bypass the timer when OMM is enabled to avoid extra delay from already waiting on opponent
        if (!skipTimer)
            yield return new WaitForSeconds(MaxWaitForServerResponseAfterConceding);

        // If server faults to send us concede results during the wait, report match loss
        if (awaitingConcedeResponse)
        {
            yield return EndGameOperation.ReturnToFrontEndThroughAbbreviatedResults(false, "match_results_defeat_reason_concede");
            ManagerSingleton<PlayerStatsManager>.instance.UpdateEndGameStats();
        }
    }

    public static void PlaceStarter(string entityID)
    {
        // Dragged cards are recalled first, then the starter is placed in the active slot for this
        // client's side.
        MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand.RecallDraggedCards();
        if (NetworkMatchController.currentMatchInfo.isPlayer1)
        {
            MatchUserOperations.PlaceCard(entityID, BoardPos.ACTIVE1, "");
        }
        else
        {
            MatchUserOperations.PlaceCard(entityID, BoardPos.ACTIVE2, "");
        }
    }

    // Network Lockout Feedback when a message is sent
    public static void MessageSent(string errorMsg, SharedSDKUtils.MessageType messageType)
    {
        // Ordered forward messages leave the turn timer running; every other message type stops
        // it.
        if (messageType != SharedSDKUtils.MessageType.OrderedForwardMatchMessage)
        {
            MonoSingleton<MatchManager>.instance.actionTimer.StopTimer();
        }

        if (!string.IsNullOrEmpty(errorMsg))
        {
            // On an error, the event is queued, then the queue is sent. On success, highlights and
            // banner buttons are turned off while the reply is awaited.
            ManagerSingleton<NewRelicManager>.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_MATCH_ERROR)
                .Add("message", errorMsg)
                .Add("matchID", NetworkMatchController.currentMatchInfo.matchID));
            ManagerSingleton<NewRelicManager>.instance.api.SendPostQueueYield();
        }
        else
        {
            if (MonoSingleton<MatchManager>.instance != null)
            {
                MonoSingleton<MatchManager>.instance.DisableAllCardHighlights(HighlightView.HighlightState.OFF);
                MonoSingleton<MatchManager>.instance.SetBannerButtonInteractability(false);
            }
        }
    }

    //Match Operations
    private static void HideOpponentNotification()
    {
        // Null checks let this run before the match scene or notification exists.
        if (MonoSingleton<MatchManager>.instance != null && MonoSingleton<MatchManager>.instance.opponentNotification != null)
        {
            MonoSingleton<MatchManager>.instance.opponentNotification.Hide();
        }
    }

    public static bool PerformingOperations()
    {
        // Counts only queued operations; a running one with an empty queue returns false.
        return processingOperations.Count > 0;
    }
    public static bool PerformingAnimations()
    {
        // True if an operation is running, any are queued, or the op lock is held.
        return currentOperation != null || processingOperations.Count > 0 || (MonoSingleton<MatchManager>.instance != null && MonoSingleton<MatchManager>.instance.OpLock.IsLocked());
    }

    //Uses SDK method to retrieve the current board state
    public static void ParseBoard(MatchLogic.MatchBoard boardState)
    {
        // Started on the shared coroutine host because this static method has no MonoBehaviour of
        // its own.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ParsePlacement(boardState));
    }

    /// <summary>
    /// Rebuilds the board from a snapshot. It discards pending operations, plays setup moves (or
    /// the first-time-user setup), applies the snapshot, queues moves and attachments for active
    /// cards, waits for them to drain, then restores prizes, tokens, turn owner and hand state.
    /// </summary>
    private static IEnumerator ParsePlacement(MatchLogic.MatchBoard boardState)
    {
        // Waits frame by frame until the MatchManager exists, since every step below uses it.
        while (MonoSingleton<MatchManager>.instance == null)
        {
            yield return null;
        }

        MatchLogic.MatchBoard currentBoard = NetworkMatchController.currentMatchInfo.GetBoardState();
        MatchManager match = MonoSingleton<MatchManager>.instance;

        // Pending operations are discarded and the running one is dropped without
        // ForceCancelOperation, so only the rebuild's own operations remain.
        processingOperations.Clear();
        currentOperation = null;

        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            yield return match.SkipSetupFTUE();
        }
        else
        {
            //Bring in all the cards appropriately
            MoveCardsModification moveLocalCards = new MoveCardsModification();
            // Each of the player's attached and active cards is paired with that player's active
            // area and its current position; the stadium joins the list of the player who owns it.
            List<CardEntity> localPlayerCardsList = currentBoard.GetPlayer1AttachedCards();
            localPlayerCardsList.AddRange(currentBoard.GetPlayer1ActiveCards());

            foreach (CardEntity card in localPlayerCardsList)
            {
                //Prize is weird, so necessary to index them
                if (card.currentPos == BoardPos.PLAYER1_CARD_PEEK)
                {
                    currentBoard.p1Prize.IndexOf(card);
                }
                moveLocalCards.AddMoveCard(card, BoardPos.PLAYER1_ACTIVE, card.currentPos);
            }
            if (currentBoard.stadium != null && currentBoard.stadium.isPlayer1)
            {
                moveLocalCards.AddMoveCard(currentBoard.stadium, BoardPos.PLAYER1_ACTIVE, BoardPos.STADIUM);
            }
            processingOperations.Enqueue(new MoveCardOperation(null, moveLocalCards));

            MoveCardsModification moveOppoCards = new MoveCardsModification();
            List<CardEntity> oppoPlayerCardsList = currentBoard.GetPlayer2AttachedCards();
            oppoPlayerCardsList.AddRange(currentBoard.GetPlayer2ActiveCards());
            foreach (CardEntity card in oppoPlayerCardsList)
            {
                //Prize is weird, so necessary to index them
                if (card.currentPos == BoardPos.PLAYER2_CARD_PEEK)
                {
                    currentBoard.p2Prize.IndexOf(card);
                }
                moveOppoCards.AddMoveCard(card, BoardPos.PLAYER2_ACTIVE, card.currentPos);
            }
            if (currentBoard.stadium != null && !currentBoard.stadium.isPlayer1)
            {
                moveOppoCards.AddMoveCard(currentBoard.stadium, BoardPos.PLAYER2_ACTIVE, BoardPos.STADIUM);
            }
            processingOperations.Enqueue(new MoveCardOperation(null, moveOppoCards));

            // Registries are reset only after both setup moves have fully played out.
            while (PerformingAnimations())
            {
                yield return null;
            }

            MonoSingleton<MatchManager>.instance.ResetRegistries();
            int currentPhase = 0;

            // Missing turn-phase metadata leaves the phase at 0, which passes true to SkipSetup.
            if (currentBoard.boardEntity.HasMetaData(MetaDataKey.TurnPhase, -1))
            {
                currentPhase = currentBoard.boardEntity.GetMetaData<int>(MetaDataKey.TurnPhase, -1, true);
            }

            yield return match.SkipSetup(currentPhase == 0);
        }

        //Puts the match into Game Play
        NetworkMatchController.currentMatchInfo.UpdateMatchBoard(boardState);

        PlayerController player1 = match.board.GetPlayer(Board.GetPlayerI(BoardPos.PLAYER1_ACTIVE));
        // Prizes are emptied here and refilled with six null slots only after the queued moves
        // finish.
        player1.prize.ClearPrizes();
        PlayerController player2 = match.board.GetPlayer(Board.GetPlayerI(BoardPos.PLAYER2_ACTIVE));
        player2.prize.ClearPrizes();
        // Deck counts use every card of each player in the snapshot: index 0 for player 1, index 1
        // for player 2.
        UpdateCardCount(new int[] { boardState.GetAllPlayer1Cards().Count, boardState.GetAllPlayer2Cards().Count });

        MoveCardsModification moveLocalCard = new MoveCardsModification();
        AttachCardsModification attachLocalCard = new AttachCardsModification();

        foreach (CardEntity card in boardState.GetPlayer1ActiveCards())
        {
            moveLocalCard.AddMoveCard(card, card.currentPos, BoardPos.PLAYER1_ACTIVE);

            foreach (CardEntity attachedCard in card.AllAttachedCards())
            {
                attachLocalCard.AddAttachedCard(attachedCard, card: card, new_pos: BoardPos.PLAYER1_ACTIVE);
            }
        }

        if (boardState.stadium != null && boardState.stadium.isPlayer1)
        {
            moveLocalCard.AddMoveCard(boardState.stadium, BoardPos.STADIUM, BoardPos.PLAYER1_ACTIVE);
        }
        processingOperations.Enqueue(new MoveCardOperation(null, moveLocalCard));
        // An attach operation is queued only when the player has at least one attached card.
        if (attachLocalCard.attachCardDeltas.Count > 0)
        {
            processingOperations.Enqueue(new AttachCardOperation(null, attachLocalCard));
        }

        // Revealed only when the opponent's active controller is of the opponent-specific type.
        if (match.board.GetPlayer(PlayerID.OPPONENT).active is OpponentActiveController opponentActiveController)
        {
            opponentActiveController.ForceRevealOpponentActive();
        }

        MoveCardsModification moveOppoCard = new MoveCardsModification();
        AttachCardsModification attachOppoCard = new AttachCardsModification();
        foreach (CardEntity card in boardState.GetPlayer2ActiveCards())
        {
            moveOppoCard.AddMoveCard(card, card.currentPos, BoardPos.PLAYER2_ACTIVE);
            foreach (CardEntity attachedCard in card.AllAttachedCards())
            {
                attachOppoCard.AddAttachedCard(attachedCard, card: card, new_pos: BoardPos.PLAYER2_ACTIVE);
            }
        }
        if (boardState.stadium != null && !boardState.stadium.isPlayer1)
        {
            moveOppoCard.AddMoveCard(boardState.stadium, BoardPos.STADIUM, BoardPos.PLAYER2_ACTIVE);
        }
        processingOperations.Enqueue(new MoveCardOperation(null, moveOppoCard));
        if (attachOppoCard.attachCardDeltas.Count > 0)
        {
            processingOperations.Enqueue(new AttachCardOperation(null, attachOppoCard));
        }


        // Waits for both the queue and the running slot to empty before the final state is
        // restored.
        while (currentOperation != null || processingOperations.Count > 0)
        {
            yield return null;
        }

        player1.prize.FillPrizesWithNulls(6);
        player2.prize.FillPrizesWithNulls(6);

        UpdateAllSingleUseTokensForPlayer(player1, boardState.player1);
        UpdateAllSingleUseTokensForPlayer(player2, boardState.player2);

        // Turn owner comes from the board entity's turn-player metadata.
        match.OnPlayerTurn(boardState.boardEntity.GetMetaData<int>(MetaDataKey.TurnPlayer, -1, true));
        match.ReEvaluateCardsForPossibleActions();
        match.MatchInfoSidebar.EndTurnButton.UnblockAll();
        // Clearing the processing status and unlocking the hand make the board interactive again
        // after the rebuild.
        match.SetOperationProcessingStatus(false);

        var localHand = match.board.GetPlayer(PlayerID.LOCAL).hand;
        localHand.UnlockHand();
        localHand.SetHandToLastUnlockedState();
    }

    private static void UpdateAllSingleUseTokensForPlayer(PlayerController player, PlayerEntity playerEntity)
    {
        // Each single-use token is switched on or off by whether the player entity carries its
        // metadata key.
        foreach (var metaDataKey in SidebarConfigHelper.AllSingleUseMetaDataKeys)
        {
            player.ToggleSingleUseActionToken(
                singleUseActionKey: SidebarConfigHelper.GetSingleUseStringKeyForMetaDataKey(metaDataKey),
                state: playerEntity.HasMetaData(metaDataKey));
        }
    }

    /// <summary>
    /// Enqueues up to three MoveCardOperations, using the card's current position as the pivot
    /// between firstPos and finalPos. When finalPos is DISCARD1 or DISCARD2, only the first two are
    /// queued.
    /// </summary>
    public static void MoveSingleCard(CardEntity oneCard, BoardPos firstPos, BoardPos finalPos)
    {
        BoardPos finalPosTemp = oneCard.currentPos;
        MoveCardsModification setup = new MoveCardsModification();
        setup.AddMoveCard(oneCard, firstPos, finalPosTemp, null, 0, 0);
        processingOperations.Enqueue(new MoveCardOperation(null, setup));

        MoveCardsModification move = new MoveCardsModification();
        move.AddMoveCard(oneCard, finalPos, firstPos, null, 0, 0);
        processingOperations.Enqueue(new MoveCardOperation(null, move));

        if (finalPos != BoardPos.DISCARD1 && finalPos != BoardPos.DISCARD2)
        {
            MoveCardsModification finish = new MoveCardsModification();
            finish.AddMoveCard(oneCard, finalPosTemp, finalPos, null, 0, 0);
            processingOperations.Enqueue(new MoveCardOperation(null, finish));
        }
    }

    public static void UpdateCardCount(int[] deckCounts)
    {
        // Index 0 goes to player 1 and index 1 to player 2, so the array needs at least two
        // elements.
        PlayerController player1 = MonoSingleton<MatchManager>.instance.board.GetPlayer(Board.GetPlayerI(BoardPos.PLAYER1_ACTIVE));
        PlayerController player2 = MonoSingleton<MatchManager>.instance.board.GetPlayer(Board.GetPlayerI(BoardPos.PLAYER2_ACTIVE));
        player1.deck.RefreshCardCount(deckCounts[0]);
        player2.deck.RefreshCardCount(deckCounts[1]);
    }

    /// <summary>
    /// Clears queues, callbacks, boundary and input state, but does not cancel a running operation;
    /// CancelOperationAndResetCachedStaticElements does both.
    /// </summary>
    public static void ResetCachedStaticElements()
    {
        matchOperationInterrupt = null;
        awaitingConcedeResponse = false;
        unlimitedInputUpdate = null;
        processingOperations?.Clear();
        QueuedActions?.Clear();
        currentOperation = null;
        currentOperationInfo.actionsList.Clear();
        currentOperationInfo.operationID = "";
        opponentTimeoutCoroutine = null;
        inMatchInput = false;
        ActionEntity = "";
        onOperationComplete = null;
        onOperationBatchComplete = null;
    }

    public static void CancelOperationAndResetCachedStaticElements()
    {
        // Allow current operation to stop its coroutine and state if it needs to
        currentOperation?.ForceCancelOperation();
        // Reset runs after the cancel, so the cancelled operation is still current while it cleans
        // up.
        ResetCachedStaticElements();
    }
}

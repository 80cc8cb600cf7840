/*
 * Runs one match step as a Unity coroutine on the MonoBehaviour passed to Run, and reports to
 * MatchNetworkParser when it finishes. StartOperation may start a timeout countdown on a separate
 * coroutine host, lets any open menus react, runs the subclass's RunOperation, and then completes.
 * On a timeout or an abnormal exit it stops its coroutines, posts a "MatchOperationFailure" event
 * to NewRelic, reactivates the runner, calls the subclass cleanup hook and completes.
 * MoveCardOperation applies a list of card move deltas. It first prepares each affected owner for
 * reordering, removal or insertion and collects their blocking checks, then moves each card in its
 * own coroutine and waits until a shared counter reaches zero and no check blocks. On failure it
 * snaps every card to its destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MatchLogic;
using NewRelicPost;
using UnityEngine;
using RainierClientSDK;
using LANNOLIX.Localization;
using LANNOLIX.Localization.Api;
using LANNOLIX.Localization.Impl;
using LANNOLIX.NewRelic;
using LANNOLIX.Coroutines;
using LANNOLIXAudioWrapper;

/// <summary>
/// Subclasses implement RunOperation and must set operationCompletedNormally to true at its end, or
/// StartOperation treats the exit as abnormal. The timeout fallback is active only when a subclass
/// overrides TimeoutDuration_s with a positive value.
/// </summary>
public abstract class MatchOperation
{
    /// <summary>
    /// May be null for client-initiated steps. GetInitiatingPlayer and AppendOperationResultData
    /// both handle that case.
    /// </summary>
    protected MatchLogic.MatchOperationResult operation;
    /// <summary>
    /// Set by Run. Starts and stops the run coroutine, and is reactivated by
    /// RestoreCoroutineRunnerActivity after a failure.
    /// </summary>
    protected MonoBehaviour coroutineRunner;
    /// <summary>
    /// These handles let the failure and cancel paths stop the coroutines. Complete clears them.
    /// </summary>
    Coroutine startCoroutine = null;
    Coroutine runCoroutine = null;
    /// <summary>
    /// Passed to each open menu at start and recorded in the failure analytics.
    /// </summary>
    ActionModification baseMod = null;
    protected bool operationCompletedNormally = false;

    /// <summary>
    /// The base TimeoutDuration_s returns -1, so the base class has no timeout.
    /// </summary>
    public bool ImplementsTimeoutFallback => TimeoutDuration_s > 0f;

    /// <summary>
    /// Posted as "NotedProblems", or as "none" when empty.
    /// </summary>
    protected StringBuilder notedProblems = new StringBuilder();

    protected abstract IEnumerator RunOperation();

    /// <summary>
    /// A null operation, player operation or account ID returns the fallback. Otherwise the result
    /// is LOCAL if the account matches this client's accountID and OPPONENT if it does not.
    /// </summary>
    protected PlayerID GetInitiatingPlayer(PlayerID fallbackForUnknown = PlayerID.UNKNOWN) {
        string operationAccountID = operation?.playerOperation?.accountID;
        if (string.IsNullOrEmpty(operationAccountID))
            return fallbackForUnknown;

        return ( operationAccountID == ClientHandler.instance.accountID ) ? PlayerID.LOCAL : PlayerID.OPPONENT;
    }

    /// <param name="mod">If not reacting to server-communicated modification, mod can be 
    ///                   provided as null
    ///                   </param>
    protected MatchOperation( MatchOperationResult operation, ActionModification mod = null ) {
        this.operation = operation;
        this.baseMod = mod;
    }


    /// <summary>
    /// IsRunning is set before the coroutine starts, so the timeout countdown and StartOperation
    /// both see it as true.
    /// </summary>
    public void Run( MonoBehaviour owner ) {
        IsRunning = true;
        this.coroutineRunner = owner;
        this.startCoroutine = owner.StartCoroutine( StartOperation() );
    }

    /// <summary>
    /// Order: timeout countdown, menu handling, then RunOperation, then completion or failure
    /// handling.
    /// </summary>
    IEnumerator StartOperation() {
        // The countdown runs on AnywhereCoroutine rather than coroutineRunner, so the
        // StopCoroutine calls on the runner in the failure paths do not stop it. Once IsRunning
        // turns false it does nothing.
        if (ImplementsTimeoutFallback)
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(StartOperationTimeoutCountdown());


        // Every menu in the history handles the new operation before RunOperation starts, and this
        // coroutine waits for the whole sequence.
        if (MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen()) {
            yield return MonoSingleton<MatchManager>.instance.MenuNavigation.RunSequenceOnAllMenusInHistory( menu => { return menu.HandleNewOperationStart( this, baseMod ); } );
        }


        // The handle is stored before yielding so that ProcessOperationFailure or
        // ForceCancelOperation can stop RunOperation midway.
        runCoroutine = coroutineRunner.StartCoroutine( RunOperation() );
        yield return runCoroutine;

        // With a timeout in place, an abnormal exit goes through the full failure path, which
        // already calls Complete. yield break skips the second Complete below.
        if ( ImplementsTimeoutFallback && !operationCompletedNormally && IsRunning) {
            // timeout is implemented. If we haven't completed yet and the match still thinks we're running, we we exited abnormally
            ProcessOperationFailure(OperationFailureMode.UNEXPECTED_EXIT);

            IsRunning = false;
            yield break;
        }
        // Without a timeout fallback, an abnormal exit is only logged. No cleanup runs before
        // completing.
        if ( operationCompletedNormally == false ) {
            LogOperationFailure(OperationFailureMode.UNEXPECTED_EXIT);
        }
        Complete();
    }

    /// <summary>
    /// Example: a MoveCardOperation with 4 deltas and a 0.25 s stagger waits 7 + 4 × 0.25 = 8 s. If
    /// the operation already completed, IsRunning is false and nothing happens.
    /// </summary>
    IEnumerator StartOperationTimeoutCountdown() {
        yield return new WaitForSeconds( TimeoutDuration_s );

        if (IsRunning)
            ProcessOperationFailure( OperationFailureMode.TIMEOUT_ELAPSED );

    }

    /// <summary>
    /// The single exit point of all paths. IsRunning becomes false before the parser is told the
    /// operation is done.
    /// </summary>
    void Complete() {
        runCoroutine = null;
        startCoroutine = null;
        IsRunning = false;
        MatchNetworkParser.OnOperationComplete( this );
    }

    /// <summary>
    /// The coroutines are stopped first so that RunOperation cannot keep changing state during
    /// cleanup. The failure is logged before cleanup, so subclass data such as cards still moving
    /// reflects the stuck state rather than the repaired one.
    /// </summary>
    void ProcessOperationFailure(OperationFailureMode failureMode) {
        if (runCoroutine != null)
            coroutineRunner.StopCoroutine( runCoroutine );

        if (startCoroutine != null)
            coroutineRunner.StopCoroutine( startCoroutine );

        LogOperationFailure(failureMode);

        RestoreCoroutineRunnerActivity();
        CleanupAfterOperationFailure();
        Complete();
    }

    /// <summary>
    /// Same teardown as a failure, but no analytics event is posted and the runner is not
    /// reactivated.
    /// </summary>
    public void ForceCancelOperation() {
        if ( runCoroutine != null )
            coroutineRunner.StopCoroutine( runCoroutine );

        if ( startCoroutine != null )
            coroutineRunner.StopCoroutine( startCoroutine );

        CleanupAfterOperationFailure();
        Complete();
    }

    void LogOperationFailure(OperationFailureMode failureMode) {        
        ManagerSingleton<NewRelicManager>.instance.api.Post( GetOperationFailureAnalyticsEvent(failureMode) );
    }

    /// <summary>
    /// Called after the run and start coroutines are stopped and before Complete. Subclasses use it
    /// to force their partial work into a final state.
    /// </summary>
    protected virtual void CleanupAfterOperationFailure() { }


    /// <summary>
    /// Fields are added in a fixed order: failure mode, operation data, modification data,
    /// subclass-specific data, then noted problems.
    /// </summary>
    IInsightsEvent GetOperationFailureAnalyticsEvent( OperationFailureMode failureMode ) {
        var timeoutEvent = InsightsEvent.GetSESEvent("MatchOperationFailure");
        timeoutEvent.Add("FailureMode", failureMode.ToString());
        AppendOperationResultData( timeoutEvent, operation );
        AppendActionModData( timeoutEvent, baseMod );
        AppendOperationSpecificTimeoutData( timeoutEvent );
        AppendNotedProblems( timeoutEvent );
        return timeoutEvent;
    }

    void AppendNotedProblems( InsightsEvent timeoutEvent ) {
        timeoutEvent.Add("NotedProblems", notedProblems.Length > 0 ? notedProblems.ToString() : "none");
    }

    protected enum OperationFailureMode
    {
        UNEXPECTED_EXIT,
        TIMEOUT_ELAPSED
    }

    /// <summary>
    /// For a null operation this records only "ClientInitiated" and the local player's entity ID,
    /// with no OperationClass. Otherwise it records the concrete class name and the operation,
    /// player, match, type and status fields.
    /// </summary>
    IInsightsEvent AppendOperationResultData( IInsightsEvent evt, MatchOperationResult result ) {
        if ( operation == null ) {
            return
            evt
                .Add( "OperationID", "ClientInitiated" )
                .Add( "PlayerID", NetworkMatchController.GetPlayerEntityID( PlayerID.LOCAL ) )
                ;
        }

        evt
            .Add( "OperationClass", GetType().ToString() )
            .Add( "OperationID", operation.operationID )
            .Add( "OperationNumber", operation.operationNumber )
            .Add( "PlayerID", operation.playerOperation.accountID )
            .Add( "MatchID", operation.playerOperation.matchID )
            .Add( "OperationType", operation.playerOperation.operationType.ToString() )
            .Add("OperationStatus", operation.operationStatus.ToString())
            ;
        return evt;
    }

    /// <summary>
    /// A null modification records only "NoActionModification". Otherwise it records the action,
    /// its origin card and the timeout length.
    /// </summary>
    void AppendActionModData( IInsightsEvent evt, ActionModification actionMod ) {
        if (actionMod == null ) {
            evt.Add("ActionModType", "NoActionModification");
            return;
        }

        string cardID;
        // The fallback runs only when the lookup fails and leaves cardID equal to UnknownCardID.
        // It then uses the origin entity's board position as text, or "Unknown" when there is no
        // match info, board or entity.
        if (!MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID( actionMod.actionOriginEntityID, out cardID ) && cardID == MatchManager.UnknownCardID ) {

            MatchBoard board = NetworkMatchController.currentMatchInfo?.GetBoardState();
            MatchEntity mEntity = board?.GetEntityByID( actionMod.actionOriginEntityID );
            cardID = mEntity?.currentPos.ToString()  ?? "Unknown";
        }

        string actionName = NetworkMatchController.currentMatchInfo?.GetAction(actionMod.actionGUID)?.actionName ?? "Unknown";
        evt
            .Add("ActionModType", actionMod.GetType().ToString())
            .Add("ActionGUID", actionMod.actionGUID)
            .Add("ActionName", actionName)
            .Add("SubActionProcessID", actionMod.subActionProcessID)
            .Add("ActionOriginEID", actionMod.actionOriginEntityID)
            .Add("ActionOriginCardID", cardID)
            .Add("TimeoutDuration", TimeoutDuration_s)
            .Add("MatchOrientation", MonoSingleton<MatchManager>.instance.MatchOrientation.ToString());

        AddModifiedEntities( evt, actionMod.updatedEntityIDs );
    }

    protected virtual void AppendOperationSpecificTimeoutData( IInsightsEvent evt ) { }

    /// <summary>
    /// Builds one line such as "E0: (ab12) cardID = 'name' |" for each entity, or "none" for an
    /// empty sequence. Each entity ID needs at least four characters, because Substring(0, 4)
    /// throws on shorter strings.
    /// </summary>
    void AddModifiedEntities( IInsightsEvent evt, IEnumerable<string> updatedEntityIDs ) {
        int i = 0;
        StringBuilder updated = new StringBuilder();
        foreach (string entityID in updatedEntityIDs)
        {
            updated.Append( $"E{i}: ({entityID.Substring(0, 4)}) ");

            var cardInfo = CardInfo.Get( entityID );

            // The card ID comes from CardInfo when present, otherwise from the match manager. An
            // empty ID is written as "???".
            string cardID   = cardInfo != null ? cardInfo.cardSourceID : MonoSingleton<MatchManager>.instance.GetSourceCardIdForEntity( entityID );
            string cardName = "";
            if (MonoSingleton<MatchManager>.instance) {
                MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID( entityID, out cardName, false );
            }

            updated.Append( string.IsNullOrEmpty( cardID ) ? "???" : ( cardID + " = '" + cardName + "'" ) );
            updated.Append( " |" );
            i++;
        }
        if (i == 0)
            updated.Append( "none" );
        evt.Add( "updatedEntityIDs", updated.ToString() );
    }

    /// <summary>
    /// True from Run until Complete. The timeout countdown and StartOperation read it to decide
    /// whether failure handling still applies.
    /// </summary>
    public bool IsRunning { get; private set; }

    /// <summary>
    /// The runner's GameObject and component are turned back on after a failure, so later work
    /// started on this runner can run coroutines again.
    /// </summary>
    void RestoreCoroutineRunnerActivity() {
        if (!coroutineRunner.gameObject.activeSelf)
            coroutineRunner.gameObject.SetActive( true );
        if (!coroutineRunner.enabled)
            coroutineRunner.enabled = true;
    }

    /// <summary>
    /// Any value of zero or less disables the timeout fallback.
    /// </summary>
    protected virtual float TimeoutDuration_s { get { return -1f; } }
}

/// <summary>
/// Moves cards between board positions as described by a MoveCardsModification, with optional
/// staggering, visual refresh and knockout effects. It sets a 7 s base timeout plus a per-card
/// allowance.
/// </summary>
public class MoveCardOperation : MatchOperation
{
    /// <summary>
    /// Filled by ProcessCardEntityID with each delta's coroutine and card, and read by the failure
    /// cleanup. Dictionary.Add throws if the same delta key is processed twice.
    /// </summary>
    protected  Dictionary<object, ProcessedCard> movedCards = new Dictionary<object, ProcessedCard>();

    /// <summary>
    /// Stays null when the ActionModification constructor is used. RunOperation, TimeoutDuration_s
    /// and the failure cleanup all read mod.moveCardDeltas.
    /// </summary>
    MoveCardsModification mod = null;

    /// <summary>
    /// Set to the number of deltas before any card coroutine starts. Each ProcessCard decrements it
    /// once it reaches its end.
    /// </summary>
    int numProcessingCards = 0;

    /// <summary>
    /// When true, each card's damage and effects are refreshed from saved card info after it
    /// arrives.
    /// </summary>
    bool updateVisuals = false;

    /// <summary>
    /// Passed to SetOwnership. Combined with updateVisuals being false, it also staggers the start
    /// of each card.
    /// </summary>
    bool onlyAnimate = false;

    /// <summary>
    /// Shared by all card coroutines. Each writer sets it immediately before a synchronous MoveCard
    /// call, so each SetOwnership call reads its own card's index.
    /// </summary>
    int cardInsertionIndex = -1;

    /// <summary>
    /// Holds the blocking predicates returned by the owners. It is null until RunOperation prepares
    /// the owners, and the analytics then report "None".
    /// </summary>
    List<Func<bool>> MovementCompletionBlockChecks = null;

    public MoveCardOperation(MatchOperationResult operation, ActionModification mod) : base(operation, mod)
    {
        
    }

    public MoveCardOperation(MatchOperationResult operation, MoveCardsModification mod) : base(operation, mod)
    {
        this.mod = mod;
    }

    /// <summary>
    /// Use this overload to refresh visuals or to stagger animation-only moves. The other overloads
    /// leave both flags false.
    /// </summary>
    public MoveCardOperation(MatchOperationResult operation, MoveCardsModification mod, bool updateVisuals, bool onlyAnimate) : base(operation, mod)
    {
        this.mod = mod;
        this.updateVisuals = updateVisuals;
        this.onlyAnimate = onlyAnimate;
    }

    protected override IEnumerator RunOperation()
    {
        if (MonoSingleton<MatchManager>.instance.WaitingOwner.HasWaitingPrivateCards)
        {
            // Only deltas whose source entity ID does not start with "PRIVATE" are passed, as card
            // addresses copied from their source.
            MonoSingleton<MatchManager>.instance.WaitingOwner.PublicizeWaitingCards(mod.moveCardDeltas.Where(delta => !delta.fromCardAddress.entityID.StartsWith("PRIVATE")).Select(x => new CardAddress
            {
                entityID = x.fromCardAddress.entityID,
                pos = x.fromCardAddress.pos,
                index = x.fromCardAddress.index
            }));
        }
        // Owners must be prepared before any card starts moving. The returned checks are stored so
        // the wait loop and the analytics can both call them.
        MovementCompletionBlockChecks = PrepareOwnersForMotion( mod.moveCardDeltas );

        if ( mod.moveCardDeltas.Count > 0 ) {
            // Only the first delta's source zone is checked. If it is a prize zone, every delta is
            // passed to that prize owner's overlay.
            BoardPos moveBackZone = mod.moveCardDeltas[0].fromCardAddress.pos;
            if (MatchUtils.IsPrize( moveBackZone )) {
                PlayerID prizeOwner = Board.GetPlayerI( moveBackZone );
                FlipMovedPrizesInSelectionOverlay( prizeOwner, mod.moveCardDeltas );
            }
        }

        // One WaitForSeconds instance is reused for every stagger.
        WaitForSeconds waitBetweenCards = new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.moveOp_waitBetweenCardsIfOnlyAnimate);

        StringBuilder log = new StringBuilder("");

        if(operation != null)
            log.AppendFormat("Move Card operation {0}", operation.operationID);

        // Set before the loop, because each started coroutine decrements it and one may finish
        // before the loop ends.
        numProcessingCards = mod.moveCardDeltas.Count;

        HashSet<PlayerCardOwner> modifiedOwners = new HashSet<PlayerCardOwner>();

        foreach (MoveCardsModification.MoveCardDelta delta in mod.moveCardDeltas)
        {
            log.AppendFormat("\n ID: {0}", delta.fromCardAddress.pos);

            modifiedOwners.Add( MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.toCardAddress.pos ) );
            modifiedOwners.Add( MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.fromCardAddress.pos ) );
            // Card coroutines run on AnywhereCoroutine, so the base failure path does not stop
            // them. CleanupAfterOperationFailure stops them through movedCards.
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine( ProcessCardEntityID( delta ) );
            if ( !updateVisuals && onlyAnimate )
            {
                yield return waitBetweenCards;
            }
            log.AppendFormat("\n ToPos: {0}", delta.toCardAddress.pos);
        }

        // The loop waits one frame at a time until every card coroutine has finished and no owner
        // check reports blocking. Any returns false on an empty list.
        while (numProcessingCards > 0 || MovementCompletionBlockChecks.Any(isBlocking => isBlocking()))
            yield return null;

        // The results and issue text are not used here. The same validations are reported by
        // AppendOperationSpecificTimeoutData.
        foreach ( PlayerCardOwner owner in modifiedOwners ) {
            if (owner is IRequiresInsertPreparation insertCheck) {
                string issues;
                insertCheck.ValidateCompletedInsertion( out issues );
            }

            if (owner is IRequiresRemovalPreparation removalCheck) {
                string issues;
                removalCheck.ValidateCompletedRemoval( out issues );
            }
        }

        operationCompletedNormally = true;
    }

    /// <summary>
    /// Does nothing unless the prize menu is waiting for a selection. It then animates the
    /// selection using each delta's source entity, position and index.
    /// </summary>
    private static void FlipMovedPrizesInSelectionOverlay( PlayerID playerID, List<MoveCardsModification.MoveCardDelta> moveDeltas ) {
        var player = MonoSingleton<MatchManager>.instance.board.GetPlayer( playerID );
        if (player.prize.prizeDisplayMenu.IsAwaitingSelection) {
            player.prize.prizeDisplayMenu.AnimateSelection(
                moveDeltas.Select( delta =>
                    (delta.fromCardAddress.entityID, delta.fromCardAddress.pos, delta.fromCardAddress.index) ), false, null );
        }
    }

    /// <summary>
    /// Sorts deltas by position. A move within one position goes to the reorder list when that
    /// owner is an IReorderableCardHolder. Otherwise the source index is queued for removal and the
    /// destination index for insertion, each only when the index is 0 or more and the owner needs
    /// preparation. Example: index 2 to 0 in a reorderable position gives one reorder entry (id, 2,
    /// 0). A source index of -1 into a destination at index 3 gives only an insertion at 3.
    /// </summary>
    List<Func<bool>> PrepareOwnersForMotion( List<MoveCardsModification.MoveCardDelta> deltas ) {
        Dictionary<BoardPos, List<KeyValuePair<int, string>>> removalIndices = new Dictionary<BoardPos, List<KeyValuePair<int, string>>>();
        Dictionary<BoardPos, List<KeyValuePair<int, string>>> insertionIndices = new Dictionary<BoardPos, List<KeyValuePair<int, string>>>();
        Dictionary<BoardPos, List<CardReorderInfo>> reorderInfo = new Dictionary<BoardPos, List<CardReorderInfo>>();

        foreach ( MoveCardsModification.MoveCardDelta delta in deltas ) {
            bool canReorder = false;
            if ( delta.fromCardAddress.pos == delta.toCardAddress.pos) {
                // Once a position has a list, ContainsKey short-circuits the owner type lookup.
                if ( reorderInfo.ContainsKey( delta.fromCardAddress.pos ) || MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.fromCardAddress.pos ) is IReorderableCardHolder) {
                    if (reorderInfo.ContainsKey( delta.fromCardAddress.pos )) {
                        reorderInfo[delta.fromCardAddress.pos].Add( new CardReorderInfo( delta.fromCardAddress.entityID, delta.fromCardAddress.index, delta.toCardAddress.index ) );
                    } else {
                        reorderInfo.Add( delta.fromCardAddress.pos, new List<CardReorderInfo>() { new CardReorderInfo( delta.fromCardAddress.entityID, delta.fromCardAddress.index, delta.toCardAddress.index ) } );
                    }
                    canReorder = true;
                }
            }
          
            if (!canReorder) {
                if (delta.fromCardAddress.index >= 0) {
                    if ( removalIndices.ContainsKey( delta.fromCardAddress.pos ) || MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.fromCardAddress.pos ) is IRequiresRemovalPreparation ) {
                        if ( removalIndices.ContainsKey( delta.fromCardAddress.pos ) ) {
                            removalIndices[delta.fromCardAddress.pos].Add( new KeyValuePair<int, string>( delta.fromCardAddress.index, delta.fromCardAddress.entityID ) );
                        } else {
                            removalIndices.Add( delta.fromCardAddress.pos, new List<KeyValuePair<int, string>>() { new KeyValuePair<int, string>( delta.fromCardAddress.index, delta.fromCardAddress.entityID ) } );
                        }
                    }
                }
            }

            if (!canReorder && delta.toCardAddress.index >= 0) {
                if( insertionIndices.ContainsKey( delta.toCardAddress.pos ) || MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.toCardAddress.pos ) is IRequiresInsertPreparation) {
                    if ( insertionIndices.ContainsKey( delta.toCardAddress.pos ) ) {
                        insertionIndices[delta.toCardAddress.pos].Add( new KeyValuePair<int, string>( delta.toCardAddress.index, delta.toCardAddress.entityID ) );
                    } else {
                        insertionIndices.Add( delta.toCardAddress.pos, new List<KeyValuePair<int, string>>() { new KeyValuePair<int, string>( delta.toCardAddress.index, delta.toCardAddress.entityID ) } );
                    }
                }
            }
        }

        List<Func<bool>> blockCheckFns = new List<Func<bool>>();

        // Owners are called in a fixed order: reorders, then removals, then insertions. Only
        // non-null checks are kept, so owners that need no waiting add nothing.
        foreach ( var kvp in reorderInfo ) {
            if (MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( kvp.Key ) is IReorderableCardHolder reorderSource ) {
                
                Func<bool> completionBlockCheck = reorderSource.ReorderCards( kvp.Value );
                if (completionBlockCheck != null)
                    blockCheckFns.Add( completionBlockCheck );
            }
        }

        foreach (var kvp in removalIndices) {
            if (MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( kvp.Key ) is IRequiresRemovalPreparation removalSource ) {
                Func<bool> completionBlockCheck = removalSource.PrepareForRemoval( kvp.Value );
                if ( completionBlockCheck != null )
                    blockCheckFns.Add( completionBlockCheck );
            }
        }

        foreach ( var kvp in insertionIndices ) {
            if ( MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( kvp.Key ) is IRequiresInsertPreparation insertionRecipient ) {
                
                Func<bool> completionBlockCheck = insertionRecipient.PrepareForInsertion( kvp.Value );
                if ( completionBlockCheck != null )
                    blockCheckFns.Add( completionBlockCheck );
            }
        }

        return blockCheckFns;
    }

    /// <summary>
    /// Finds the card by its source address, runs ProcessCard for it, and records the coroutine and
    /// card so a failure can stop the coroutine and reuse the card.
    /// </summary>
    protected IEnumerator ProcessCardEntityID(MoveCardsModification.MoveCardDelta delta)
    {
        Card3D c = MonoSingleton<MatchManager>.instance.GetCard(delta.fromCardAddress.entityID, delta.fromCardAddress.pos, delta.fromCardAddress.index,true,false);

        Coroutine coroutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(ProcessCard(c, delta.fromCardAddress.pos, delta.toCardAddress.pos, delta.toCardAddress.index));

        movedCards.Add(delta, new ProcessedCard(coroutine, c));

        yield return coroutine;
    }

    /// <summary>
    /// Moves a private card first, sets the shared insertion index, then starts the move. It waits
    /// for the animation, hides the card if it enters the opponent's hand, refreshes visuals if
    /// requested, and finally decrements the counter.
    /// </summary>
    protected IEnumerator ProcessCard(Card3D card, BoardPos prevPosBoard, BoardPos toPosBoard, int insertionIndex)
    {

        if(card.IsPrivate)
            MonoSingleton<MatchManager>.instance.MovePrivateCard(card, prevPosBoard, toPosBoard);

        PlayerController p = MonoSingleton<MatchManager>.instance.board.GetPlayer(card.playerID);

        cardInsertionIndex = insertionIndex;

        PlayerPos toPos = Board.GetPlayerPos(toPosBoard);

        MoveCard(p, card, toPos);

        // Waits one frame at a time until the positioner stops animating.
        while ( card.positioner.isAnimating && card ) {
            yield return null;
        }

        // if this is the opponent's player's card, privatize their card per rules
        if (card.playerID == PlayerID.OPPONENT && MatchUtils.IsHand(toPosBoard) && card.entityID != "PRIVATE") {
            card.Privatize(toPosBoard);
        }

        if (updateVisuals)
        {
            card.health.UpdateDamageFromSavedCardInfo();
            card.UpdateEffects();
        }


        // Runs only if the coroutine reaches its end. A stopped coroutine leaves the count above
        // zero, which the analytics report as MoveCardsNumStillMoving.
        numProcessingCards--;
    }

    /// <summary>
    /// Attaches the card under the parent found by entity ID, waits for its animation, then
    /// decrements the shared counter like ProcessCard.
    /// </summary>
    protected IEnumerator ProcessAttachedCard(Card3D cardToAttach, BoardPos toPosBoard, int toIndex, string newParentCardEntityId)
    {
        Card3D newParentCard = MonoSingleton<MatchManager>.instance.GetCard(newParentCardEntityId);

        cardToAttach.SetOwnership(newParentCard, false, false, false, false);       
        while (cardToAttach.positioner.isAnimating && cardToAttach != null)
        {
            yield return null;
        }

        numProcessingCards -= 1;
    }

    protected virtual void MoveCard( PlayerController player, Card3D card, PlayerPos toPos )
	{
        ICardOwner slot = player.GetSlot(toPos);
		// Placing is true only when the card leaves a hand for a slot other than active, deck or
		// prize.
		bool placingCard = card.owner is HandController && toPos != PlayerPos.ACTIVE && toPos != PlayerPos.DECK && toPos != PlayerPos.PRIZE;
        this.MoveCard( card, slot, placingCard );
	}

    protected void MoveCard( Card3D card, ICardOwner owner, bool placingCard) {
        bool pendingKO = card.knockoutPending;
        // Computed per card from the modification's reveal flags for this client's player slot.
        bool revealToMe = ShouldRevealToMe();
        // The knockout events are queued around SetOwnership, so the start effect fires before the
        // motion and the completion fires after it. triggerOnCancel makes
        // them run even when the motion is cancelled.
        if ( pendingKO )
            QueueGuaranteedMotionEvent( card, OnKnockoutMotionStart );
        // The placing flag is dropped when onlyAnimate is set. onlyAnimate and the shared
        // cardInsertionIndex are passed through.
        card.SetOwnership( owner, !onlyAnimate && placingCard, revealToMe, onlyAnimate, false, cardInsertionIndex );
        if ( pendingKO ) {
            QueueGuaranteedMotionEvent( card, OnKnockoutMotionComplete );
        }
    }

    private static void QueueGuaranteedMotionEvent( Card3D card, CardAnimEventTrigger.CardAnimEvent evt ) {
        card.positioner.QueueAnimation( new CardAnimEventTrigger( evt, triggerOnCancel: true ) );
    }

    /// <summary>
    /// Replaces the current knockout effect with the motion FX for the move.
    /// </summary>
    private static void OnKnockoutMotionStart( CardPositioner positioner ) {
        positioner.card.RemoveCurrentKnockoutEffect();
        positioner.card.AttachKnockoutEffectParticles( ManagerSingleton<FXManager>.instance.SpawnKnockoutFX( KnockoutEffectType.KO_Motion ) );
    }

    /// <summary>
    /// Clears the effect and the knockout flag once the motion ends or is cancelled.
    /// </summary>
    private static void OnKnockoutMotionComplete( CardPositioner positioner ) {
        positioner.card.RemoveCurrentKnockoutEffect();
        positioner.card.SetKoFlag( isKnockedOut: false );
    }

    private bool ShouldRevealToMe() {
        // Example: revealToP1 true and revealToP2 false reveals on player 1's client only. A null
        // mod never reveals.
        return mod != null && (( mod.revealToP1 && NetworkMatchController.isPlayer1 ) || ( mod.revealToP2 && !NetworkMatchController.isPlayer1 ));
    }

    /// <summary>
    /// 7 s base plus one stagger interval per delta, so longer staggered moves get more time before
    /// the fallback triggers.
    /// </summary>
    protected override float TimeoutDuration_s => 7f
                + ( mod.moveCardDeltas.Count * MonoSingleton<MatchManager>.instance.paths.moveOp_waitBetweenCardsIfOnlyAnimate );

    /// <summary>
    /// Records the counter, the last insertion index, the reveal flag, the current result of each
    /// block check, one entry per delta, and owners whose insertion or removal validation fails.
    /// </summary>
    protected override void AppendOperationSpecificTimeoutData( IInsightsEvent evt ) {
        base.AppendOperationSpecificTimeoutData( evt );

        evt.Add("MoveCardsNumStillMoving", numProcessingCards);
        evt.Add("MoveCardsInsertIndex", cardInsertionIndex);
        evt.Add("MoveCardsRevealedToMe", ShouldRevealToMe() ? "Y" : "N");

        // block checks
        StringBuilder blockReasonLog = new StringBuilder();
        if (MovementCompletionBlockChecks != null) {
            // Each check is called now, so the log shows whether it is still blocking at failure
            // time. It is labeled by the declaring object's type, or as static when there is no
            // target.
            foreach (Func<bool> blockFn in MovementCompletionBlockChecks) {
                if (blockFn.Target == null)
                    blockReasonLog.Append( $"Static fn : Blocked={blockFn()}" );
                else
                    blockReasonLog.Append( $"{blockFn.Target.GetType()} : Blocked={blockFn()}" );
            }
        } else {
            blockReasonLog.Append( "None" );
        }

        evt.Add("MoveCardsBlockChecks", blockReasonLog.ToString());

        // The builder is reused for the validation failures below.
        blockReasonLog.Clear();

        // requested delta instruction
        for (int i = 0; i < mod.moveCardDeltas.Count; i++) {
            // Each delta gets its own key, MoveCard0, MoveCard1 and so on. The value holds the
            // card ID, the first four entity ID characters, the reveal flag and the from and to
            // position@index.
            var delta = mod.moveCardDeltas[i];
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID( delta.fromCardAddress.entityID, out string cardID );
            string revealed = delta.isRevealed ? "Y" : "N";
            evt.Add( $"MoveCard{i}", $"{cardID}({delta.fromCardAddress.entityID.Substring( 0, 4 )}) : revl={revealed} {delta.fromCardAddress.pos}@{delta.fromCardAddress.index} to {delta.toCardAddress.pos}@{delta.toCardAddress.index}" );
        }

        // Collects the same owner set as RunOperation, but here the validation results decide what
        // is logged.
        HashSet<PlayerCardOwner> modifiedOwners = new HashSet<PlayerCardOwner>();

        foreach (MoveCardsModification.MoveCardDelta delta in mod.moveCardDeltas)
        {
            modifiedOwners.Add( MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.toCardAddress.pos ) );
            modifiedOwners.Add( MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos( delta.fromCardAddress.pos ) );
        }

        foreach ( PlayerCardOwner modOwner in modifiedOwners ) {
            if (modOwner is IRequiresInsertPreparation insertCheck && !insertCheck.ValidateCompletedInsertion(out string insertionIssues )) {
                blockReasonLog.AppendLine( $"{modOwner.name} T:{modOwner.GetType()} insrtFail\nIssues:\n{insertionIssues}" );
            }

            if (modOwner is IRequiresRemovalPreparation removalCheck && !removalCheck.ValidateCompletedRemoval( out string removalIssues )) {
                blockReasonLog.AppendLine( $"{modOwner.name} T:{modOwner.GetType()} rmvFail.\nIssues:\n{removalIssues}" );
            }
        }

        // "-" means every owner passed validation.
        evt.Add("MoveCardInvalidResults", blockReasonLog.Length == 0 ? "-" : blockReasonLog.ToString());
    }

    /// <summary>
    /// Stops the per-card coroutines, which run outside coroutineRunner. It then replays every
    /// delta: the card is moved with the same steps as ProcessCard, and its animation is finished
    /// at once. numProcessingCards is not changed.
    /// </summary>
    protected override void CleanupAfterOperationFailure() {
        foreach (var moveCard in movedCards) {
            if (moveCard.Value.coroutine != null)
                LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StopCoroutine( moveCard.Value.coroutine );
        }

        foreach (MoveCardsModification.MoveCardDelta delta in mod.moveCardDeltas) {
            Card3D c = GetMovedCardForFailure( delta );

            if (c == null) continue;

            // A card with no card info is treated as private and moved with MovePrivateCard first.
            if (c.cardInfo == null) {
                MonoSingleton<MatchManager>.instance.MovePrivateCard( c, delta.fromCardAddress.pos, delta.toCardAddress.pos );
            }

            PlayerController p = MonoSingleton<MatchManager>.instance.board.GetPlayer( c.playerID );

            // The shared index is set just before the synchronous MoveCard, as in ProcessCard.
            cardInsertionIndex = delta.toCardAddress.index;

            PlayerPos toPos = Board.GetPlayerPos( delta.toCardAddress.pos );

            MoveCard(p, c, toPos);
            // immediately finish the animation
            c.positioner.StopAllAnimations();
            // The current mover forces the card into its final position after all animations have
            // stopped.
            c.positioner.CurrentMover.ForceMovedCardIntoPosition( c.positioner );

            if ( c.playerID == PlayerID.OPPONENT && MatchUtils.IsHand( delta.toCardAddress.pos) && c.entityID != "PRIVATE" ) {
                c.Privatize( delta.toCardAddress.pos );
            }

            if( updateVisuals ) {
                c.health.UpdateDamageFromSavedCardInfo();
                c.UpdateEffects();
            }

        }
    }

    /// <summary>
    /// Prefers the card captured when its coroutine started. Deltas whose coroutine never started,
    /// such as those still waiting on the stagger, are looked up by their source address.
    /// </summary>
    Card3D GetMovedCardForFailure( MoveCardsModification.MoveCardDelta delta ) {
        if (movedCards.TryGetValue(delta, out var processedCard ) && processedCard?.card != null) {
            return processedCard.card;
        }

        return MonoSingleton<MatchManager>.instance.GetCard(delta.fromCardAddress.entityID, delta.fromCardAddress.pos, delta.fromCardAddress.index, true, false); ;
    }

    /// <summary>
    /// Pairs a card with the coroutine moving it, so failure cleanup can stop the coroutine and
    /// reuse the card.
    /// </summary>
    protected class ProcessedCard {
        public Coroutine coroutine;
        public Card3D card;

        public ProcessedCard( Coroutine coroutine, Card3D card ) {
            this.coroutine = coroutine;
            this.card = card;
        }
    }
}

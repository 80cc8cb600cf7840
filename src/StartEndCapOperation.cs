using System.Collections;
using UnityEngine;
using MatchLogic;

/// <summary>
/// Marks the start or end of operation processing, locking or unlocking the hand and the end turn button.
/// </summary>
public class StartEndCapOperation : MatchOperation
{
    private const string blockingKey = "Process";
    private bool _startOfOperations;

    /// <summary>
    /// Passes no modification to the base; the instance is told only whether it opens or closes a
    /// batch of operations.
    /// </summary>
    public StartEndCapOperation(MatchOperationResult operation, bool startOfOperations) : base(operation, null)
    {
        _startOfOperations = startOfOperations;
    }

    protected override IEnumerator RunOperation()
    {
        PlayerController player = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL);

        // Start cap: clears highlights and locks the hand and end-turn button under one key so
        // input cannot race server results.
        if (_startOfOperations)
        {
            MonoSingleton<MatchManager>.instance.DisableAllCardHighlights();

            //Fix soft locks if you're awaiting an opponent input and you press end turn
            if (OpInputRequestOperation.IsAwaitingOpponentInput)
            {
                MonoSingleton<MatchManager>.instance.MessageBarScreenSpace.SetMessageBarVisibility(false);
                OpInputRequestOperation.StopAwaitingOpponentInput();
            }


            player.hand.LockHand();
            MonoSingleton<MatchManager>.instance.MatchInfoSidebar.EndTurnButton.Block(blockingKey);
            MonoSingleton<MatchManager>.instance.SetOperationProcessingStatus(true);
        }
        else
        {
            // Several end caps may be queued; only when nothing is left to process does the hand
            // unlock, so an intermediate end cap keeps input locked.
            if(MatchNetworkParser.GetProcessingQueueCount() == 0) //Last op -> resume normal play
            {
                player.hand.UnlockHand();
                player.hand.SetHandToLastUnlockedState();
                // Possible actions are recomputed before the end-turn button is unblocked so it is
                // updated with the fresh result.
                var hasPossibles = MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(); //Attempting to fix a softlock caused by card statuses not carrying across Ends sometimes
                MonoSingleton<MatchManager>.instance.MatchInfoSidebar.EndTurnButton.Unblock(blockingKey);
                MonoSingleton<MatchManager>.instance.MatchInfoSidebar.EndTurnButton.UpdatePossibleActions(hasPossibles);

                //If something left the banner button blocked, force it back to active.
                MonoSingleton<MatchManager>.instance.SetBannerButtonInteractability(true);



                MonoSingleton<MatchManager>.instance.RefreshVisibleActionDisplays(); //Show action displays if cards can act
                MonoSingleton<MatchManager>.instance.SetOperationProcessingStatus(false);
            }
            
            // Runs on every end cap, not only the last; the fixed wait covers the bench resize
            // animation.
            if(RespondToBenchSizeChanges()) //Pad out the amount of time we take in operation processing on turn end if necessary due to bench size change animation
            {
                yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.startEndCapOp_benchResizeDuration);
            }
        }

        operationCompletedNormally = true;
    }


    private bool RespondToBenchSizeChanges()
    {
        bool changeDisplay =             ChangeDisplayedBenchSizeIfModified(MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(BoardPos.LOCAL_BENCH) as BenchController);
        // Non-short-circuit | so both benches are checked and updated even when the first one
        // changed.
        changeDisplay = changeDisplay | ChangeDisplayedBenchSizeIfModified(MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(BoardPos.OPPONENT_BENCH) as BenchController);
        return changeDisplay;
    }

    private bool ChangeDisplayedBenchSizeIfModified(BenchController bench)
    {
        // The unity bool check skips a missing or destroyed bench, including when the owner is not
        // a BenchController.
        if(bench && bench.IsServerBenchCapDifferentFromDisplayed())
        {
            bench.UpdateBenchLimitDisplayFromServerValue();
            return true;
        }
        return false;
    }
}

/*
 * Runs one local player selection as a match operation. If it was interrupted before running, it
 * only shows a skipped message for a configured time and completes. Otherwise it reports that
 * selection started, waits for any prize menu still awaiting a selection to finish its closing
 * animation, then hands the request to the selection overlay. The coroutine polls a flag each
 * frame until one of the two overlay callbacks clears it for this same request.
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

public class InputRequestOperation : MatchOperation
{
    private PlayerSelection selectionRequest;
    private bool isAwaitingPrizeClosure;

    public bool WasInterruptedBeforeRunning { get; set; }

    public string SelectionID => selectionRequest?.selectionID;

    /// <summary>
    /// Starts true; only the two overlay callbacks below clear it, and the coroutine keeps waiting
    /// until then.
    /// </summary>
    bool currentlyRequesting = true;
    public InputRequestOperation(PlayerSelection selectionRequest) : base(null, null)
    {
        this.selectionRequest = selectionRequest;
    }

    protected override IEnumerator RunOperation()
    {
        if (WasInterruptedBeforeRunning)
        {
            MonoSingleton<MatchManager>.instance.MessageBarOverlay.Setup("match_selection_skipped", null, null, 0.5f);
            yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.selectionSkippedMessageDuration);

            MonoSingleton<MatchManager>.instance.MessageBarOverlay.Close();

            operationCompletedNormally = true;
            yield break;
        }


        MonoSingleton<MatchManager>.instance.InvokeSelectionStateChangedCallback(PlayerID.LOCAL, true);

        //Generic prize close
        isAwaitingPrizeClosure = false;
        PrizeCardSelectionMenu prizeMenu = MonoSingleton<SelectionOverlayOpener>.instance.GetBattleMenu<PrizeCardSelectionMenu>();
        if (prizeMenu != null && prizeMenu.IsAwaitingSelection)
        {
            isAwaitingPrizeClosure = true;
            // The trigger also fires on cancel, so a cancelled animation still releases the wait
            // below.
            prizeMenu.AnimateSelection(GetPositionOfSelectedCard(), false, new CardAnimEventTrigger((_) => { isAwaitingPrizeClosure = false; }, triggerOnCancel: true));
        }
        while (isAwaitingPrizeClosure)
            yield return null;

        MonoSingleton<SelectionOverlayOpener>.instance.RunSelectionRequest(selectionRequest,
            OnFinished, //Finished Action
            OnContinueWithoutClosing //Continue without closing action
        );

        while (currentlyRequesting) yield return null;

        operationCompletedNormally = true;
    }

    /// <summary>
    /// A sequence with exactly one entry: the origin card's entity ID, board position and index
    /// from the request.
    /// </summary>
    IEnumerable<(string, BoardPos, int)> GetPositionOfSelectedCard()
    {
        yield return (selectionRequest.originCardEntityID, selectionRequest.originCardBoardPos, selectionRequest.originCardPositionIndex);
    }

    private void OnFinished(PlayerSelection finishedSelection)
    {
        // Reference check: callbacks for any other selection are ignored.
        if (finishedSelection == selectionRequest)
        {
            MonoSingleton<MatchManager>.instance.InvokeSelectionStateChangedCallback(PlayerID.LOCAL, false);

            currentlyRequesting = false;
        }
    }

    private void OnContinueWithoutClosing(PlayerSelection finishedSelection)
    {
        // Clears the wait only when the request is flagged to stay open, and unlike the finished
        // path it does not report that selection ended.
        if (finishedSelection == selectionRequest && selectionRequest.KeepOpenThroughFlaggedInterrupts)
        {
            currentlyRequesting = false;
        }
    }
}

/*
 * Registers with the match manager for state changes, and when play passes to the opponent's turn
 * while a confirmation is open, cancels it automatically.
 */
using UnityEngine;

public class TurnCleanup
{
    private ModalDrawerBuilder overlayDrawerBuilder;
    private MatchManager matchManager;

    public TurnCleanup(MatchManager matchManager, ModalDrawerBuilder overlayDrawer)
    {
        this.matchManager = matchManager;
        this.overlayDrawerBuilder = overlayDrawer;

        matchManager.AddMatchStateChangedCallback(HandleMatchStateChanged);
    }

    private void HandleMatchStateChanged(MatchManager.MatchState newState)
    {
        // Other states and an idle confirmation are left alone.
        if(newState == MatchManager.MatchState.OpponentTurn && matchManager.Confirm.IsInConfirmation)
        {
            matchManager.Confirm.AutoCancelConfirmation();
        }
    }
}

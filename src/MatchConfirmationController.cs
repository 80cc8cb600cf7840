/*
 * Tracks one confirmation drawer opened through a ModalDrawerBuilder. ConfirmMatchAction marks the
 * confirmation open and passes MarkClosed as the close callback, which clears both flags.
 * AutoCancelConfirmation fires the drawer's bottom button event once, only while the drawer is
 * neither closed nor closing. It also marks the confirmation cancelled, so IsInConfirmation turns
 * false at once.
 */
using UnityEngine.Events;

public class MatchConfirmationController {
    private ModalDrawerBuilder confirmationContainer;
    private bool isConfirmationOpen;
    private bool wasCancelled;

    public bool IsInConfirmation => isConfirmationOpen && !wasCancelled;

    public MatchConfirmationController(ModalDrawerBuilder drawerBuilder)
    {
        confirmationContainer = drawerBuilder;
    }

    public void ConfirmMatchAction(UnityAction onConfirm, UnityAction onCancel, string confirmHeaderLocID, string confirmMessageLocID,
        string confirmButtonStringLocID, string cancelButtonLocID, string dismissalKey = null)
    {
        isConfirmationOpen = true;
        wasCancelled = false;
        confirmationContainer
            .ConfirmDestructiveAction(onConfirm, onCancel, confirmHeaderLocID, confirmMessageLocID, confirmButtonStringLocID,
                cancelButtonLocID, MarkClosed, dismissalKey);
    }

    private void MarkClosed()
    {
        isConfirmationOpen = false;
        wasCancelled = false;
    }

    public void AutoCancelConfirmation()
    {
        if (isConfirmationOpen && !wasCancelled && !IsDrawerClosedOrClosing)
        {
            // Set before invoking, so a repeated call, including one reached through the invoked
            // event, returns without firing again.
            wasCancelled = true;
            confirmationContainer.Drawer.InvokeBottomButtonEvent();
        }
    }

    private bool IsDrawerClosedOrClosing => confirmationContainer.Drawer.OpenState == ModalElementContainer.State.Closed || confirmationContainer.Drawer.OpenState == ModalElementContainer.State.Closing;
}

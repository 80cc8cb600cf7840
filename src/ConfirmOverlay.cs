/*
 * A reusable confirm dialog: SetConfirmText fills the three localized labels and stores callbacks,
 * and Confirm and Cancel run the inspector events followed by those callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using LANNOLIX.Localization;

public class ConfirmOverlay : OverlayScreenGroup
{
    [SerializeField] private LocText titleLocText;
    [SerializeField] private LocText messageLocText;
    [SerializeField] private LocText userActionLocText;
    public UnityEvent OnConfirm;
    public UnityEvent OnCancel;
    private System.Action pendingConfirm;
    private System.Action pendingCancel;

    public override bool IgnoresOverlayExclusivity => true;

    protected override void Start()
    {
        Deactivate();
    }

    /// <summary>
    /// Each call replaces both stored callbacks, so passing none clears any left from an earlier
    /// prompt; labels not assigned in the inspector are skipped.
    /// </summary>
    public void SetConfirmText(string titleLocId, string messageLocId, string userActionLocId, System.Action onConfirm = null, System.Action onCancel = null)
    {
        pendingConfirm = onConfirm;
        pendingCancel = onCancel;

        if (titleLocText)
        {
            titleLocText.SetTextByID(titleLocId);
        }

        if (messageLocText)
        {
            messageLocText.SetTextByID(messageLocId);
        }

        if (userActionLocText)
        {
            userActionLocText.SetTextByID(userActionLocId);
        }
    }

    public void Confirm()
    {
        // Runs the listeners on the UnityEvent and the callback given to SetConfirmText. Nothing here closes the overlay.
        OnConfirm?.Invoke();
        pendingConfirm?.Invoke();
    }

    /// <summary>
    /// The stored cancel callback stays set afterwards, so it runs again on a later Cancel unless
    /// SetConfirmText is called first.
    /// </summary>
    public void Cancel()
    {
        OnCancel?.Invoke();
        pendingCancel?.Invoke();
    }
}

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

    /// <summary>
    /// Lets this overlay show alongside other overlays.
    /// </summary>
    public override bool IgnoresOverlayExclusivity => true;

    protected override void Start()
    {
        Deactivate();
    }

    /// <summary>
    /// Each text is set only if its reference is assigned; unassigned fields are left as they were.
    /// </summary>
    public void SetConfirmText(string titleLocId, string messageLocId, string userActionLocId, System.Action onConfirm = null, System.Action onCancel = null)
    {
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
        // Runs only the listeners on the UnityEvent. Nothing here closes the overlay.
        OnConfirm?.Invoke();
    }

    public void Cancel()
    {
        OnCancel?.Invoke();
    }
}

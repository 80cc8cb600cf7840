/*
 * Shows a localized notification through the Open animator trigger and hides it with Close; isOpen
 * keeps repeated Hide calls from firing Close again.
 */
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;

public class OpponentNotificationOverlay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI messageTxt;
    [SerializeField] private Animator mainAnim;
    private bool isOpen;

    public void Awake()
    {
        // Forcing isOpen true lets the following Hide fire Close once, so the overlay starts
        // hidden.
        isOpen = true;
        Hide();
    }

    public void Show(string locID)
    {
        isOpen = true;
        messageTxt.text = LocalizationManager.Instance.GetString(locID);
        mainAnim.SetTrigger("Open");
    }

    public void Hide()
    {
        if (isOpen)
        {
            isOpen = false;
            mainAnim.SetTrigger("Close");
        }
    }
}

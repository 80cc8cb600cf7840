using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The start-up message box: a title, a message, a confirm button and an optional cancel button
/// (shown only when a cancel action is given). Confirm runs its action and, unless told otherwise,
/// closes the box; cancel runs its action and closes it.
/// </summary>
public class SimpleMessage : MonoBehaviour
{
    [SerializeField] private GameObject root;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private TMP_Text confirmText;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;

    private UnityAction _onConfirm;
    private UnityAction _onCancel;
    private bool _closeOnConfirm;

    public bool IsOpen { get; private set; }

    /// <summary>Opens the box with already localized texts.</summary>
    public void OpenNewMessage(string title, string message, string confirm, UnityAction onConfirm, UnityAction onCancel = null, bool closeOnConfirm = true)
    {
        if (titleText) titleText.text = title;
        if (messageText) messageText.text = message;
        if (confirmText) confirmText.text = confirm;
        _onConfirm = onConfirm;
        _onCancel = onCancel;
        _closeOnConfirm = closeOnConfirm;

        if (confirmButton)
        {
            confirmButton.onClick.RemoveListener(Confirm);
            confirmButton.onClick.AddListener(Confirm);
        }
        if (cancelButton)
        {
            cancelButton.onClick.RemoveListener(Cancel);
            cancelButton.onClick.AddListener(Cancel);
            cancelButton.gameObject.SetActive(onCancel != null);
        }
        (root ? root : gameObject).SetActive(true);
        IsOpen = true;
        Debug.Log($"SimpleMessage: {title} | {message} [{confirm}]");
    }

    /// <summary>Opens the box with localization IDs; the message ID is formatted with messageArgs.</summary>
    public void OpenNewMessage(string titleLocId, string messageLocId, object[] messageArgs, string confirmLocId, UnityAction onConfirm, UnityAction onCancel = null, bool closeOnConfirm = true)
    {
        string message = Localize(messageLocId);
        if (messageArgs != null && messageArgs.Length > 0)
        {
            message = string.Format(message, messageArgs);
        }
        OpenNewMessage(Localize(titleLocId), message, Localize(confirmLocId), onConfirm, onCancel, closeOnConfirm);
    }

    public void Confirm()
    {
        UnityAction action = _onConfirm;
        if (_closeOnConfirm) Close();
        action?.Invoke();
    }

    public void Cancel()
    {
        UnityAction action = _onCancel;
        Close();
        action?.Invoke();
    }

    public void Close()
    {
        IsOpen = false;
        (root ? root : gameObject).SetActive(false);
    }

    private static string Localize(string locId)
    {
        if (string.IsNullOrEmpty(locId) || LocalizationManager.Instance == null) return locId ?? "";
        string localized = LocalizationManager.Instance.GetString(locId);
        return string.IsNullOrEmpty(localized) ? locId : localized;
    }
}

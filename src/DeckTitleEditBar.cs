/*
 * Makes a TMP input field editable on request and, when a name is submitted, locks the field again
 * and either passes the name to the caller's callback or restores the prior name if the input is
 * blank.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_InputField))]
public class DeckTitleEditBar : MonoBehaviour
{
    private TMP_InputField myInputField;
    private UnityAction<string> onSubmit;

    private void Awake()
    {
        myInputField = GetComponent<TMP_InputField>();
    }

    public void StartEditing(UnityAction<string> OnSubmit)
    {
        onSubmit = OnSubmit;
        myInputField.interactable = true;
        // Saved so a blank submission can put the old text back.
        previousName = myInputField.text;
        myInputField.Select();
    }

    public void OnSubmitName(string newName)
    {
        myInputField.interactable = false;
        // Whitespace-only names count as blank, so "   " restores previousName and the callback is
        // not called.
        if (string.IsNullOrEmpty(newName) || string.IsNullOrWhiteSpace(newName))
        {
            myInputField.text = previousName;
        }
        else
        {
            onSubmit?.Invoke(newName);
        }
        // Cleared so a later submit without a new StartEditing invokes nothing.
        onSubmit = null;
    }

    private string previousName = "";
}

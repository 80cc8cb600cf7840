/*
 * Fills the rename text field with the deck's current name as its starting text.
 */
using _Rainier.Scripts.Decorators;
using TMPro;
using UnityEngine;

public class RenameDeckOverlay : MonoBehaviour
{
    [SerializeField, RequiredDecorator("Rename TextField")]
    private TMP_InputField renameTextField;

    public void SetRenameFieldDefault(string deckName)
    {
        renameTextField.text = deckName;
    }
}

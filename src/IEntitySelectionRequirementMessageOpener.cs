/// <summary>
/// Opens a message about an incomplete selection. The required variant offers only a cancel button,
/// while the optional variant adds a submit button, and each button gets its own label and Unity
/// click event.
/// </summary>
public interface IEntitySelectionRequirementMessageOpener
{
    public void OpenIncompleteRequiredSelectionMessage(string message, string cancelText, UnityEngine.UI.Button.ButtonClickedEvent onCancel);

    public void OpenIncompleteOptionalSelectionMessage(string message, string submitText, UnityEngine.UI.Button.ButtonClickedEvent onSubmit, string cancelText, UnityEngine.UI.Button.ButtonClickedEvent onCancel);
}

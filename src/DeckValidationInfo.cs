using _Rainier.Scripts.Decorators;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one validation row, made of an icon and a localized message. Both serialized fields must
/// be assigned in the inspector.
/// </summary>
public class DeckValidationInfo : MonoBehaviour
{
    #region Private Data
    [SerializeField]
    [RequiredDecorator("LocText used to present validation message.")]
    private LocText message;

    [SerializeField]
    [RequiredDecorator("Image shown to left for validation state.")]
    private Image icon;
    #endregion

    #region Public Interface
    /// <summary>
    /// Sets the values for the deck validation state
    /// </summary>
    /// <param name="validationSprite">Sprite represents state (Valid, Has Warning, Is Invalid)</param>
    /// <param name="validationMessageLocId">Localization ID for the message.</param>
    /// <param name="spriteColor">Sets color of the icon to fit theme.</param>
    public void SetInfo(Sprite validationSprite, string validationMessageLocId, Color spriteColor)
    {
        // Takes a localization ID, not display text.
        message.SetTextByID(validationMessageLocId);
        icon.sprite = validationSprite;
        icon.color = spriteColor;
    }
    #endregion
}

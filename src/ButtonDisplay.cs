/*
 * Applies one of four visual states to a button. Each state recolours the background image, the
 * text and the optional icon, and swaps the text's font material. The last state set is stored so
 * that the attract animation comes back only when the button goes from disabled to normal.
 * Disabling the component also hides that animation.
 */
using LANNOLIX.Progression;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ButtonDisplay : MonoBehaviour
{
	[Header("Button Display")]
	[SerializeField] Image ButtonImage;
	[SerializeField] Color NormalColor = Color.white;
	[SerializeField] Color HighlightedColor = Color.white;
	[SerializeField] Color PressedColor = Color.white;
	[SerializeField] Color DisabledColor = Color.white;

	[Header("Text and Icon Display")]
	[SerializeField] TextMeshProUGUI ButtonText;
	[SerializeField] RawImage ButtonIcon;
	[SerializeField] Color EnabledColor_T = Color.white;
	[SerializeField] Color DisabledColor_T = Color.white;
	[SerializeField] Material EnabledStyle;
	[SerializeField] Material DisabledStyle;

	[Header("Enabled attract animation")]
	[SerializeField] GameObject enableAttractAnim;

	/// <summary>
	/// Read by SetButtonNormal to tell whether the previous state was disabled.
	/// </summary>
	private buttonState lastButtonState;

	private void OnDisable()
	{
		// Turn off animation when the parent object is toggled off
		if (enableAttractAnim != null && enableAttractAnim.gameObject.activeSelf)
			enableAttractAnim.SetActive(false);
	}

	public void SetButtonNormal()
	{
		ButtonImage.color = NormalColor;
		ButtonText.color = EnabledColor_T;
		ButtonText.fontMaterial = EnabledStyle;

		// The icon is optional, but ButtonImage and ButtonText are used without null checks, so
		// both must be assigned.
		if(ButtonIcon != null)
			ButtonIcon.color = EnabledColor_T;

		// Returning from highlight or pressed does not switch the animation on; only a
		// disabled-to-normal change does. Highlight and pressed leave the animation as it was.
		if (enableAttractAnim != null && lastButtonState == buttonState.disabled)
			enableAttractAnim.SetActive(true);

		lastButtonState = buttonState.normal;
	}

	public void SetButtonHighlight()
	{
		ButtonImage.color = HighlightedColor;
		ButtonText.color = EnabledColor_T;
		ButtonText.fontMaterial = EnabledStyle;

		if (ButtonIcon != null)
			ButtonIcon.color = EnabledColor_T;

		lastButtonState = buttonState.highlight;
	}

	public void SetButtonPressed()
	{
		ButtonImage.color = PressedColor;
		ButtonText.color = EnabledColor_T;
		ButtonText.fontMaterial = EnabledStyle;

		if (ButtonIcon != null)
			ButtonIcon.color = EnabledColor_T;

		lastButtonState = buttonState.pressed;
	}

	public void SetButtonDisabled()
	{
		ButtonImage.color = DisabledColor;
		ButtonText.color = DisabledColor_T;
		ButtonText.fontMaterial = DisabledStyle;

		if (ButtonIcon != null)
			ButtonIcon.color = DisabledColor_T;

		// Every disabled call hides the animation, so it shows again only after the next
		// SetButtonNormal.
		if (enableAttractAnim != null)
			enableAttractAnim.SetActive(false);

		lastButtonState = buttonState.disabled;

	}
}

/*
 * Configures and toggles one optional button from a value-type setup. Setup either hides the
 * button, or replaces its click event, label and icon and then shows it. Showing and hiding go
 * through an AnimatedSetActive component.
 */
using UnityEngine;

using UnityEngine.UI;

using TMPro;

using LANNOLIX.Localization;

public struct AuxiliaryButtonSetup
{
	public bool         Show;
	public string       Label;
	public Texture      Icon;
	public Button.ButtonClickedEvent OnClick;

	public AuxiliaryButtonSetup( bool show, Button.ButtonClickedEvent onClick = null, Texture icon = null, string label = null )
	{
		Show    = show;
		OnClick = onClick;
		Icon	= icon;
		Label	= label;
	}
}

public class AuxiliaryButton : MonoBehaviour
{
	[SerializeField]
	private Button button;

	[SerializeField]
	private TextMeshProUGUI text;

	[SerializeField]
	private LANNOLIX.Localization.LocText locText;

	[SerializeField]
	private RawImage icon;

	[SerializeField]
	private AnimatedSetActive activeSetter;

	public void Setup( AuxiliaryButtonSetup setupData )
	{
		if ( !setupData.Show )
		{
			Hide();
			return;
		}

		// A null OnClick still gets a fresh empty event, so listeners left from an earlier Setup
		// are dropped.
		button.onClick = setupData.OnClick ?? new Button.ButtonClickedEvent();
		button.gameObject.RefreshAttachedListeners();

		// When a localization component is present it takes priority, and Label is used as a
		// string ID, not as shown text.
		if ( locText )
		{
			locText.SetTextByID( setupData.Label );
		}
		else if ( text )
		{
			text.text = setupData.Label;
		}

		if ( icon )
		{
			icon.texture = setupData.Icon;
		}

		Show();
	}

	public void Show()
	{
		activeSetter.Show();
	}

	public void Hide()
	{
		activeSetter.Hide();
	}
}

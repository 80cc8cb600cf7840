/*
 * A single language choice in the language picker, holding a serialized locale tag and forwarding
 * clicks to whichever listener the group assigns.
 */
using System;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectionButton : MonoBehaviour
{
	public String localeTag
	{
		get { return _localeTag; }
	}
	/// <summary>
	/// Falls back to the raw locale tag when no LocText is assigned; otherwise returns the
	/// LocText's resource id, which the group treats as a localization key.
	/// </summary>
	public String localeLabel
	{
		get 
		{
			if ( !_locText )
			{
				return localeTag;
			}
			return _locText.resourceId;
		}
	}

	public Action<LanguageSelectionButton> onClickedListener;
	[SerializeField] private String _localeTag;
	[SerializeField] private Button _myButton;
	[SerializeField] private CanvasGroup _selectedHighlight;
	[SerializeField] private LocText _locText;

	public void OnClickedButton()
	{
		if ( this && onClickedListener != null )
		{
			onClickedListener( this );
		}
	}

	/// <summary>
	/// The highlight is fully visible only for a non-empty tag equal to this button's own tag; any
	/// other tag hides it.
	/// </summary>
	public void SetHighlightWithLocaleTag( String tag )
	{
		if ( _selectedHighlight )
		{
			if ( !String.IsNullOrEmpty( tag ) && localeTag == tag )
			{
				_selectedHighlight.alpha = 1.0f;
			}
			else
			{
				_selectedHighlight.alpha = 0.0f;
			}
		}
	}

	public override string ToString()
	{
		return $"[LanguageSelectionButton localeTag:{localeTag}, selectedHighlight:{_selectedHighlight}, myButton{_myButton}]";
	}
}

/*
 * Customization item that shows a localized phrase, looked up by ID, in place of an icon.
 */
using UnityEngine;
using LANNOLIX.Localization;

public class PhraseCustomizationItem : CustomizationItem
{
    #region Fields
	[SerializeField]
	private LocText phraseDisplay = null;
	#endregion

	#region Methods
	public override void SetIcon(string id)
	{
		phraseDisplay.SetTextByID(id);
	}
	#endregion
}

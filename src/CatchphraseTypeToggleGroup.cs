/*
 * Switches the profile screen between intro and victory catchphrase categories through two
 * toggles. Each time the group is enabled it resets silently to the intro toggle.
 */
using UnityEngine;

public class CatchphraseTypeToggleGroup : ImprovedToggleGroup
{
    #region Fields
	[SerializeField]
	private HUBProfileController avatarStoreController = null;
	[SerializeField]
	private ImprovedToggle introPhraseToggle = null;
	[SerializeField]
	private ImprovedToggle victoryPhraseToggle = null;
	#endregion

	#region Methods
	private void OnEnable()
	{
        // Silent setters set the starting state without calling SelectCategory.
        introPhraseToggle.SetState_Silent(true);
        victoryPhraseToggle.SetState_Silent(false);
	}

    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // Toggles other than these two are ignored.
        if (updatedToggle == introPhraseToggle)
            avatarStoreController.SelectCategory((int)SharedSDKUtils.AvatarCustomizationType.Avatar_Phrase_Intro);
        else if (updatedToggle == victoryPhraseToggle)
            avatarStoreController.SelectCategory((int)SharedSDKUtils.AvatarCustomizationType.Avatar_Phrase_Victory);
    }
    #endregion
}

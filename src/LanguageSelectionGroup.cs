/*
 * Language picker that wires its buttons in Start, then confirms a change through a modal popup
 * shown over a blurred overlay. Clicking a button other than the current language opens a popup
 * whose message names the chosen language. Confirm switches the language setting and restarts the
 * project; Cancel only closes the blur. The group also implements the blur provider used by the
 * modal.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LanguageSelectionGroup : MonoBehaviour, IOverlayBlurProvider
{
	[SerializeField] List<LanguageSelectionButton> _languageSeletionButtons = new List<LanguageSelectionButton>();
		

	private String _mostRecentLocale;

	void Start()
	{
		// Buttons are collected from children only when none were assigned in the inspector.
		if ( _languageSeletionButtons.Count == 0 )
		{
			_languageSeletionButtons.AddRange( GetComponentsInChildren<LanguageSelectionButton>() );
		}
		foreach ( LanguageSelectionButton button in _languageSeletionButtons )
		{
			// The button for the current language is disabled and gets no listener, so its click
			// does nothing. Every other button has its highlight cleared, since its tag differs
			// from the current one.
			if ( LocalizationManager.Instance.localizationSettings.GetLanguageTag() == button.localeTag )
			{
				button.enabled = false;
			}
			else
			{
				button.enabled = true;
				button.SetHighlightWithLocaleTag( LocalizationManager.Instance.localizationSettings.GetLanguageTag());
				button.onClickedListener = OnClickedLocaleButton;
			}
		}
	}

    /// <summary>
    /// For the listed current languages the key gains a "_lower" suffix; for example, "lang_de"
    /// becomes "lang_de_lower" while the UI is in "fr", and stays "lang_de" otherwise.
    /// </summary>
    private string CreateLanguageFullID(string language)
    {
        string fullTag = language;

        string currentLanguage = LocalizationManager.Instance.GetCurrentLanguage();

	    if (currentLanguage == "es" || currentLanguage == "esla" || currentLanguage == "ptbr" || currentLanguage == "fr" || currentLanguage == "it")
	    {
		    fullTag = $"{language}_lower";
	    }
	    

        return fullTag;
    }

	public void OnClickedLocaleButton( LanguageSelectionButton sender )
	{
		Button.ButtonClickedEvent confirmAction = new Button.ButtonClickedEvent();
		Button.ButtonClickedEvent cancelAction = new Button.ButtonClickedEvent();
		confirmAction.AddListener( CreateConfirmLanguageAction( sender ) );
		cancelAction.AddListener( CloseBlur );

		// The buttons are listed cancel first, then confirm.
		BottomButtonSetup confirmButtonSetup = new BottomButtonSetup(true, "Global_Confirm", true, confirmAction);
		BottomButtonSetup cancelButtonSetup = new BottomButtonSetup(true, "global_cancel", true, cancelAction);
		AuxiliaryButtonSetup secondaryButtonSetup = new AuxiliaryButtonSetup( false );

		ModalPopupSetupData modalPopupSetupData = new ModalPopupSetupData("startup_select_language", //headerLocalizationResourceId
            null, // parameters
            new List<BottomButtonSetup>{cancelButtonSetup, confirmButtonSetup}, // List<BottomButtonSetup> buttonConfigs
            secondaryButtonSetup, // AuxiliaryButtonSetup secondaryButtonConfig
            ModalElementContainer.BlockerState.BLOCK, // modalBlockRaycastState
            CommonPopupSettings.PopupWidth, // float chosenPopupWidth
            Vector2.zero, // Vector2 localPosOverride
            ModalPopupSetupData.PositionMode.ANCHORED_POS, // PositionMode posMode
            null, // closePopupCallback
	        null,
	        false);

		// The chosen language's display name is localized in the current language and passed as
		// the parameter of the confirmation message.
		string localizedLanguageLoadingText = LocalizationManager.Instance.GetString( CreateLanguageFullID( sender.localeLabel ) );
		SimpleMessageModalOption.SimpleMessageSetupData messageSetupData = new SimpleMessageModalOption.SimpleMessageSetupData("startup_language_confirm", new object[]{ localizedLanguageLoadingText } );
		List<ModalDrawerOption.ModalOptionSetupData> messageDataDataList = new List<ModalDrawerOption.ModalOptionSetupData>();
		messageDataDataList.Add( messageSetupData );
		ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawerBlur( this, modalPopupSetupData, messageDataDataList );
	}

	private UnityAction CreateConfirmLanguageAction(LanguageSelectionButton sender)
	{
        return () =>
		{
	        // The language is stored before the restart so the restarted project starts in the new
	        // language.
	        LocalizationManager.Instance.localizationSettings.ChangeLanguage( sender.localeTag );
	        
			//RESTART RAINIAL
			ManagerSingleton<GameManager>.instance.RestartProject();
		};
	}

	[field: SerializeField]
	public OverlayAnimations OverlayAnimationsProvider { get; set; }

	public void OpenBlur()
	{
		if ( OverlayAnimationsProvider )
		{
			OverlayAnimationsProvider.AnimateOverlayBlur( true );
		}
	}

	public void CloseBlur()
	{
		if ( OverlayAnimationsProvider )
		{
			OverlayAnimationsProvider.AnimateOverlayBlur( false );
		}
	}
}

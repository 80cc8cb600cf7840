/*
 * A single localized button in a modal drawer. Setup replaces the button's runtime listeners with,
 * in order, the caller's action, a sound for two specific option IDs, and optionally a handler
 * that closes the drawer and disables the button. ToggleFocus and AddClickListener let other code
 * move focus to the button and add handlers after setup.
 */
using System;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class SimpleButtonModalOption : ModalDrawerOption
{
    [Serializable]
    public class SimpleButtonSetupData : ModalOptionSetupData
    {
        public string                   NameLocID;
        public Button.ButtonClickedEvent    ButtonAction;
        public bool                     CloseSettingsOnClick = true;

        public SimpleButtonSetupData(string nameLocID,
                                        Button.ButtonClickedEvent buttonAction,
                                        bool closeSettingsOnClick = true)
        {
            NameLocID = nameLocID;
            ButtonAction = buttonAction;
            CloseSettingsOnClick = closeSettingsOnClick;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.BasicButton;
        }
    }

    [SerializeField] private LocText SettingsName;
    [SerializeField] private Button SettingButton;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        SimpleButtonSetupData settingParams = (SimpleButtonSetupData)setupData;

        // Re-enabled on every Setup because the close handler below disables the button.
        SettingButton.interactable = true;
        SettingsName.SetTextByID(settingParams.NameLocID);

        // Clearing first stops listeners from an earlier Setup of this reused option from firing
        // again; the caller's action is added first, so it runs before the drawer closes.
        SettingButton.onClick.RemoveAllListeners();
        SettingButton.onClick.AddListener(settingParams.ButtonAction.Invoke);
        SettingButton.onClick.AddListener(() => {
            if (MatchAudioCollection.instance)
            {
                // The choose-first-or-second sound plays only for the two loc IDs checked here,
                // and only when a MatchAudioCollection instance exists.
                if (settingParams.NameLocID == "option1_yes" || settingParams.NameLocID == "option2_no")
                {
                    UnityEngine.Debug.Log(settingParams.NameLocID + "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.chooseFirstOrSecond);
                }
            }


        });

        if (settingParams.CloseSettingsOnClick)
        {
            SettingButton.onClick.AddListener(() => {
                parentDrawer.Close();
                // Disabling the button right after closing stops further clicks from running the
                // actions again until the next Setup.
                SettingButton.interactable = false;
            });
        }

        RefreshableListenerUtility.RefreshAttachedListeners(SettingButton.gameObject);
    }

    /// <summary>
    /// Turning focus on moves the FTUE focus to this option, and the button is interactable exactly
    /// while it is focused.
    /// </summary>
    public override void ToggleFocus(bool state)
    {
        if (state)
            FTUEMatchManager.Instance.SetFocusPosOnUI(transform);

        SettingButton.interactable = state;
    }

    /// <summary>
    /// Listeners added here are removed by the next Setup's RemoveAllListeners.
    /// </summary>
    public void AddClickListener(UnityEngine.Events.UnityAction action)
    {
        SettingButton.onClick.AddListener(action);
    }
}

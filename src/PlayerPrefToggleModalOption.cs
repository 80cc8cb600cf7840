/*
 * Shows a localized toggle bound to a PlayerPrefs integer key that stores 1 for on and 0 for off.
 * Setup reads the stored value, or the default when the key is absent, into the toggle. The value
 * is written either on every change through OnToggleChanged or once in Cleanup, depending on
 * WriteImmediately.
 */
using UnityEngine;
using LANNOLIX.Localization;

public class PlayerPrefToggleModalOption : ModalDrawerOption {
    public class PlayerPrefToggleSetupData : ModalOptionSetupData {
        public string PlayerPrefKey;
        public string ToggleDescriptionLocID;
        public bool DefaultValue;
        public bool WriteImmediately;
        public PlayerPrefToggleSetupData(bool defaultVal, string preferenceKey, string toggleDescriptionLocID, bool writeImmediately) {
            this.PlayerPrefKey = preferenceKey;
            this.DefaultValue = defaultVal;
            this.ToggleDescriptionLocID = toggleDescriptionLocID;
            this.WriteImmediately = writeImmediately;
        }
        public override ModalDrawerEntryType EntryType() {
            return ModalDrawerEntryType.PlayerPrefToggle;
        }
    }
    [SerializeField] private ImprovedToggle targetToggle;
    [SerializeField] private LocText descriptionText;
    private string prefKey;
    /// <summary>
    /// Decides the write path: true writes on every OnToggleChanged, false writes only the final
    /// state in Cleanup.
    /// </summary>
    private bool updateImmediately = false;

    public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
        base.Setup(parentDrawer, setupData);
        if(setupData is PlayerPrefToggleSetupData playerPrefSetupData) {
            this.prefKey = playerPrefSetupData.PlayerPrefKey;
            this.updateImmediately = playerPrefSetupData.WriteImmediately;
            // Set silently so that showing the stored value does not run the change handler or
            // write it.
            this.targetToggle.SetState_Silent(PlayerPrefs.GetInt(this.prefKey, playerPrefSetupData.DefaultValue ? 1 : 0) == 1);
            this.descriptionText.SetTextByID(playerPrefSetupData.ToggleDescriptionLocID);
        }
    }

    public override void Cleanup() {
        // In deferred mode the toggle's state at close is what gets saved.
        if(!this.updateImmediately) {
            this.UpdatePreference(this.targetToggle.IsOn);
        }
        base.Cleanup();
    }

    /// <summary>
    /// In deferred mode this does nothing, and Cleanup does the saving.
    /// </summary>
    public void OnToggleChanged(bool newValue) {
        if(this.updateImmediately) {
            this.UpdatePreference(newValue);
        }
    }

    private void UpdatePreference(bool value) {
        PlayerPrefs.SetInt(this.prefKey, value ? 1 : 0);
    }
}

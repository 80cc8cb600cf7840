/*
 * Shows a block of text in a modal entry with a chosen alignment, and clears that text again on
 * cleanup.
 */
using UnityEngine;
using LANNOLIX.Localization;
using TMPro;

public class LongTextModalOption : ModalDrawerOption {
    public class LongTextOptionSetupData : ModalOptionSetupData {
        public string message = "";
        public TextAlignmentOptions alignmentOptions = TextAlignmentOptions.TopLeft;
        public LongTextOptionSetupData(string msg, TextAlignmentOptions alignmentOption = TextAlignmentOptions.TopLeft) {
            this.alignmentOptions = alignmentOption;
            this.message = msg;
        }
        public override ModalDrawerEntryType EntryType() {
            return ModalDrawerEntryType.LongMessage;
        }
    }
    [SerializeField] private TextMeshProUGUI TextDisplay;
    public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
        // Any other kind of setup data leaves the display untouched.
        if (setupData is LongTextOptionSetupData longTextOptionSetupData) {
            this.TextDisplay.alignment = longTextOptionSetupData.alignmentOptions;
            this.TextDisplay.SetText(longTextOptionSetupData.message, true);
        }
    }
    public override void Cleanup() {
        // Emptied before base cleanup so that a reused entry shows no stale text.
        this.TextDisplay.text = "";
        base.Cleanup();
    }
}

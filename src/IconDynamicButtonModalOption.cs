/*
 * A button entry whose header, subheader, icon sprite and colour, and click action all come from
 * IconDynamicSetupData. Setup does not call base.Setup and does nothing for any other data type.
 * Each unassigned UI reference is skipped, so any of them may be left empty in the prefab.
 */
using System;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class IconDynamicButtonModalOption : ModalDrawerOption
{
    [Serializable]
    public class IconDynamicSetupData : ModalOptionSetupData
    {
        public string headerTextId;
        public string subHeaderTextId;
        public Sprite iconSprite;
        public Color iconColor;
        public bool closeSettingsOnClick;
        public UnityEngine.Events.UnityEvent buttonAction;

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.IconDynamicButton;
        }
    }
    
    [SerializeField] private LocText headerText;
    [SerializeField] private LocText subHeaderText;
    [SerializeField] private Image iconImage;
    [SerializeField] private Button button;
    
    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData) {
        if(setupData is IconDynamicSetupData bait) {
            if(iconImage) {
                iconImage.color = bait.iconColor;
                iconImage.sprite = bait.iconSprite;
            }
            
            if(headerText) {
                headerText.SetTextByID(bait.headerTextId);
            }
            
            if(subHeaderText) {
                subHeaderText.SetTextByID(bait.subHeaderTextId);
            }
            
            if(button) {
                // Clearing first keeps repeated Setup calls from stacking handlers.
                button.onClick.RemoveAllListeners();
                if(bait.closeSettingsOnClick) {
                    // Added before the action, so with closeSettingsOnClick the drawer's Close is
                    // registered first.
                    button.onClick.AddListener(parentDrawer.Close);
                }
                    
                // The static lambda takes the setup data as state instead of capturing it; Execute
                // invokes buttonAction.
                button.onClick.AddListener(
                    Command
                        .Obtain(bait,
                            static (s) => s.buttonAction.Invoke())
                        .Execute);
                    
                // Runs after the listener list has been rebuilt.
                RefreshableListenerUtility.RefreshAttachedListeners(button.gameObject);
            }
        }
    }
}

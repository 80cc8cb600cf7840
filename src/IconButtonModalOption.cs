/*
 * Extends the simple button entry with a secondary label, an icon and a chevron. The base Setup
 * handles the primary label and click. The extra parts are set only when the data is
 * IconButtonSetupData and are otherwise left as they were.
 */
using System;
using LANNOLIX.Commands;
using LANNOLIX.Logging;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class IconButtonModalOption : SimpleButtonModalOption {
   [SerializeField]
   private LocText SecondaryName;
   [SerializeField]
   private RawImage SettingIcon;
   [SerializeField]
   private GameObject Chevron;
   [Serializable]
   public class IconButtonSetupData : SimpleButtonSetupData {
      public string SecondaryNameLocID;
      public Texture2D Icon;
      public bool ShowChevron;
      /// <summary>
      /// The argument order differs from the base, which receives the name, the click event and
      /// then the close flag.
      /// </summary>
      public IconButtonSetupData(string primaryNameLocID, string secondaryNameLocID, Texture2D icon, bool closePanelOnClick, bool showChevron, Button.ButtonClickedEvent onClick) : base(primaryNameLocID, onClick, closePanelOnClick) {
         SecondaryNameLocID = secondaryNameLocID;
         Icon = icon;
         ShowChevron = showChevron;
      }
      public override ModalDrawerEntryType EntryType() {
         return ModalDrawerEntryType.IconButton;
      }
   }

   public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
      base.Setup(parentDrawer, setupData);

      if (setupData is IconButtonSetupData iconSetupData) {
         // A null or empty ID hides the secondary label and leaves its text unchanged.
         bool isActive = !String.IsNullOrEmpty(iconSetupData.SecondaryNameLocID);
         SecondaryName.gameObject.SetActive(isActive);
         if (isActive) {
            SecondaryName.SetTextByID(iconSetupData.SecondaryNameLocID);
         }
         
         // Assigned as given, including null.
         SettingIcon.texture = iconSetupData.Icon;
         Chevron.SetActive(iconSetupData.ShowChevron);
      }
   }

}

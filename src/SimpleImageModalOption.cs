/*
 * A modal drawer entry whose setup data only names its entry type; Setup does nothing, so the
 * prefab shows whatever it was built with.
 */
using System;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class SimpleImageModalOption : ModalDrawerOption
{
    [Serializable]
    public class SimpleImageSetupData : ModalOptionSetupData
    {
        public SimpleImageSetupData()
        {
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.SimpleImage;
        }
    }

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        
    }
}

/*
 * A simple button option that also loads a thumbnail by asset ID. Its setup data adds that ID and
 * reports the ThumbnailAssetButton entry type.
 */
using UnityEngine;

public class ThumbnailAssetButtonModalOption : SimpleButtonModalOption
{
    [SerializeField]
    private ThumbnailAssetBundleLoader graphicsLoader;
    

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        // Any other setup data type gets only the base button setup and leaves the loader
        // untouched.
        if(setupData is ThumbnailAssetButtonSetupData info)
        {
            graphicsLoader.Load(info.ThumbnailAssetID);
        }
    }

    //Thumbnail Info Setup
    [System.Serializable]
    public class ThumbnailAssetButtonSetupData : SimpleButtonSetupData
    {
        public string ThumbnailAssetID;

        public ThumbnailAssetButtonSetupData(string nameLocID, string thumbnailAssetID, UnityEngine.UI.Button.ButtonClickedEvent onClick, bool closePanelOnClick = false) : base(nameLocID, onClick, closePanelOnClick)
        {
            ThumbnailAssetID = thumbnailAssetID;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.ThumbnailAssetButton;
        }
    }
}

/*
 * A modal drawer entry that shows a banner picture: its setup data holds one asset bundle name,
 * and Setup runs the base setup and then has the raw image loader start loading from that name.
 */
using UnityEngine;


public class BannerImageModalOption : ModalDrawerOption
{
    public class BannerImageSetupData : ModalOptionSetupData
    {
        public string assetBundleName = "";

        public BannerImageSetupData(string assetBundleName)
        {
            this.assetBundleName = assetBundleName;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.BannerImage;
        }
    }

    // Inspector
    [SerializeField]
    RawImageGraphicLoader rawImageLoader;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        // The direct cast throws if setupData is any other setup type.
        rawImageLoader.StartLoad(((BannerImageSetupData)setupData).assetBundleName);
    }
}

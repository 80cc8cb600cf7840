// Stand-in for the shared logic library: the configured gift sets.
using System.Collections.Generic;

namespace SharedLogicUtils.source.DataTypes.Gifts
{
    public class GiftsData
    {
        public class GiftSetData
        {
            public string itemSetName;
            public string titleLocTag;
            public string superTitleLocTag;
            public string bodyLocTag;
            public string buttonLocTag;
            public string backgroundPortrait;
            public string backgroundLandscape;
            public string splashImagePortrait;
            public string splashImageLandscape;
        }

        public class GiftSetConfigData
        {
            public List<GiftSetData> gifts = new List<GiftSetData>();
        }

        public class GiftsConfigContent
        {
            public GiftSetConfigData giftSetConfigData;
        }
    }
}

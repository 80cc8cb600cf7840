// Stand-in for the shared logic library: an avatar outfit and the naming rules of outfit items ("hair_f_001-002").
using System;
using System.Collections.Generic;
using SharedSDKUtils;

namespace SharedLogicUtils.DataTypes
{
    public class Outfit
    {
        public string id;
        public string collectionID;
        public AvatarLookType look;
        public Dictionary<AvatarCustomizationType, string> customizations = new Dictionary<AvatarCustomizationType, string>();

        // "_f_" (or a leading "f_") marks a female item; anything else is male.
        public static AvatarLookType ItemToAvatarLookType(string item)
        {
            string name = item?.ToLowerInvariant() ?? "";
            return name.Contains("_f_") || name.StartsWith("f_") || name.EndsWith("_f") ? AvatarLookType.Female : AvatarLookType.Male;
        }

        // The text before the first '_' names the slot, e.g. "hat_m_none" is a Hat.
        public static AvatarCustomizationType ItemToCustomizationType(string item)
        {
            string prefix = item?.Split('_')[0] ?? "";
            return Enum.TryParse(prefix, true, out AvatarCustomizationType type) ? type : AvatarCustomizationType.None;
        }
    }

    public class ServiceInfoResponse
    {
        public string commit;
        public string engineSource;
        public string engineVersion;
        public string sdkVersion;
        public string image;
    }
}

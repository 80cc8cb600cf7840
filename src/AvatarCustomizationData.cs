/*
 * Avatar customization record that stores its avatar type in the base class's integer Type and
 * maps each type to a thumbnail path under Avatar/AvatarPrefabs.
 */
using System;
using SharedSDKUtils;
using SharedLogicUtils.source.DataTypes;

[Serializable]
public class AvatarCustomizationData : CustomizationData
{
    /// <summary>
    /// Casts the avatar enum into the shared int Type field, which GetCustomizationType casts back;
    /// the constructor sets all six inherited members.
    /// </summary>
    public AvatarCustomizationData(string id, AvatarCustomizationType aType, int cost, string desc, string assetName,CurrencyType cType)
    {
        ID = id;
        Type = (int)aType;
        Cost = cost;
        currencyType = cType;
        Description = desc;
        AssetName = assetName;
    }
    public AvatarCustomizationType GetCustomizationType()
    {
        return (AvatarCustomizationType)Type;
    }
    public override string GetThumbnailPath()
    {
        // Each case joins a type folder with AssetName and the "-t" suffix, so Head with AssetName
        // h01 gives Avatar/AvatarPrefabs/head/head_thumbs/h01-t; HeadWear uses the hatandhair
        // folder.
        switch (GetCustomizationType())
        {
            case AvatarCustomizationType.Eyes:
                return "Avatar/AvatarPrefabs/eyes/eyes_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.Head:
                return "Avatar/AvatarPrefabs/head/head_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.Lower:
                return "Avatar/AvatarPrefabs/lower/lower_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.HairStyle:
                return "Avatar/AvatarPrefabs/hair/hair_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.Phrase:
                return "Avatar/AvatarPrefabs/phrase/phrase_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.HeadWear:
                return "Avatar/AvatarPrefabs/hatandhair/hathair_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.Pose:
                return "Avatar/AvatarPrefabs/pose/pose_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.Upper:
                return "Avatar/AvatarPrefabs/upper/upper_thumbs/" + AssetName + "-t";
            case AvatarCustomizationType.Shoes:
                return "Avatar/AvatarPrefabs/shoes/shoes_thumbs/" + AssetName + "-t";
        }

        // Types without a case, including any int that is not a named enum value, fall through to
        // this marker string.
        return "INVALID_TYPE";
    }
}

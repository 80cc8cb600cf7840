/*
 * Serializable, reorderable map from avatar customization type to a string value.
 */
using System;
using LANNOLIX.Collections.Reorderable;

[Serializable]
public class DefaultCustomizationMap : ReorderableDictionary<SharedSDKUtils.AvatarCustomizationType, string, DefaultCustomizationMap.Kvp>
{
	[Serializable]
	public class Kvp : BKvp
	{
		
	}
	
	public override SharedSDKUtils.AvatarCustomizationType GetUniqueKey(SharedSDKUtils.AvatarCustomizationType duplicateKey)
	{
		// A duplicate key gets the next underlying enum number, for example 3 becomes 4, even if
		// that number has no named member.
		return (SharedSDKUtils.AvatarCustomizationType)((int)(duplicateKey + 1));
	}
}

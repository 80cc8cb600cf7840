/*
 * Plain data holder that maps string keys to texture-set records and to lists of customization
 * strings, both starting empty.
 */
using System.Collections.Generic;

public class AvatarAssetData
{
	public Dictionary<string, AvatarTextureSet> TextureSets = new Dictionary<string, AvatarTextureSet>();

	public Dictionary<string, List<string>> Customizations = new Dictionary<string, List<string>>();
}

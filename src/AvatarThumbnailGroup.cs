/*
 * Keeps thumbnail textures keyed by id, and unloads them on Cleanup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AvatarThumbnailGroup
{
	public Dictionary<string, Texture> _avatarModelThumbnailDictionary = new Dictionary<string, Texture>();

	/// <summary>
	/// Starts with exactly one entry; a null id throws when it is added to the Dictionary.
	/// </summary>
	public AvatarThumbnailGroup(string id, Texture thumbnail)
	{
		_avatarModelThumbnailDictionary.Add(id, thumbnail);
	}

	public void Cleanup()
	{
		// Null textures are skipped, and the dictionary is cleared afterwards whatever it held.
		foreach (KeyValuePair<string, Texture> thumbnail in _avatarModelThumbnailDictionary)
		{
			if (thumbnail.Value != null)
			{
				Resources.UnloadAsset(thumbnail.Value);
			}
		}
		_avatarModelThumbnailDictionary.Clear();
	}
}

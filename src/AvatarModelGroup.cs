/*
 * Pairs one avatar model with a list of thumbnail groups, each added through AddThumbnail with its
 * own id and texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AvatarModelGroup
{
	public GameObject _avatarModel;

	public List<AvatarThumbnailGroup> _avatarModelThumbnailsList = new List<AvatarThumbnailGroup>();

	public AvatarModelGroup(GameObject model)
	{
		_avatarModel = model;
	}

	public void AddThumbnail(string id, Texture tex)
	{
		_avatarModelThumbnailsList.Add(new AvatarThumbnailGroup(id, tex));
	}

	/// <summary>
	/// Calls Cleanup on each thumbnail group, which unloads that group's textures, and then empties
	/// the list.
	/// </summary>
	public void Cleanup()
	{
		for (int i = 0; i < _avatarModelThumbnailsList.Count; i++)
		{
			Resources.UnloadAsset(_avatarModel);
			_avatarModel = null;
			_avatarModelThumbnailsList[i].Cleanup();
		}
		_avatarModelThumbnailsList.Clear();
	}
}

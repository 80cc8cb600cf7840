/*
 * Holds up to eight texture slots for an avatar: a primary set and a secondary set, each with
 * diffuse, normal, emissive and metallic textures.
 */
using System;
using UnityEngine;

[Serializable]
public class AvatarTextureGroup
{
	public Texture _diffuse;

	public Texture _normal;

	public Texture _emissive;

	public Texture _metallic;

	public Texture _secondaryDiffuse;

	public Texture _secondaryNormal;

	public Texture _secondaryEmissive;

	public Texture _secondaryMetallic;

	/// <summary>
	/// True only when both the primary diffuse and the primary normal textures are assigned.
	/// </summary>
	public bool HasDiffuseAndNormal
	{
		get
		{
			if (_diffuse != null)
			{
				return _normal != null;
			}
			return false;
		}
	}

	/// <summary>
	/// True only when both the secondary diffuse and the secondary normal textures are assigned.
	/// </summary>
	public bool HasSecondaryDiffuseAndNormal
	{
		get
		{
			if (_secondaryDiffuse != null)
			{
				return _secondaryNormal != null;
			}
			return false;
		}
	}

	public AvatarTextureGroup()
	{
	}

	public AvatarTextureGroup(Texture diffuse, Texture normal, Texture emissive, Texture metallic)
	{
		_diffuse = diffuse;
		_normal = normal;
		_emissive = emissive;
		_metallic = metallic;
	}

	public void SetSecondaries(Texture diffuse, Texture normal, Texture emissive, Texture metallic)
	{
		_secondaryDiffuse = diffuse;
		_secondaryNormal = normal;
		_secondaryMetallic = metallic;
		_secondaryEmissive = emissive;
	}

	/// <summary>
	/// Copies the other group's primary slots into this group's secondary slots and leaves its own
	/// secondaries unread; a null argument throws NullReferenceException.
	/// </summary>
	public void SetSecondaries(AvatarTextureGroup textureGroup)
	{
		_secondaryDiffuse = textureGroup._diffuse;
		_secondaryNormal = textureGroup._normal;
		_secondaryMetallic = textureGroup._metallic;
		_secondaryEmissive = textureGroup._emissive;
	}

	/// <summary>
	/// Only drops the references to the textures; nothing is unloaded here.
	/// </summary>
	public void Cleanup()
	{
		_diffuse = null;
		_normal = null;
		_emissive = null;
		_metallic = null;
		_secondaryDiffuse = null;
		_secondaryNormal = null;
		_secondaryMetallic = null;
		_secondaryEmissive = null;
	}
}

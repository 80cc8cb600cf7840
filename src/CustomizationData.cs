/*
 * Base customization record. Subclasses override GetThumbnailPath and GetThumbnail, and the base
 * versions return a placeholder string and null.
 */
using System;
using SharedLogicUtils.source.DataTypes;
using UnityEngine;

[Serializable]
public class CustomizationData
{
	#region Members
	public string ID = "";
	/// <summary>
	/// Stays -1 unless set, as the avatar constructor does by casting its enum into it.
	/// </summary>
	public int Type = -1;
	public int Cost = 0;
	public CurrencyType currencyType;
	public string Description = "";
	public string AssetName = "";

	#endregion
	#region Constructors
	#endregion
	#region Methods
	public virtual string GetThumbnailPath()
	{
		return "GENERIC_CUSTOMIZATION_DATA";
	}

	public virtual Texture GetThumbnail()
	{
		return null;
	}
	#endregion
}

/*
 * Loads holo foil materials into a lookup by foil type, and picks a foil type for a card id
 * string.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardInfoHelper : ScriptableObject
{
	/// <summary>
	/// Stays empty unless Initialize runs with the Resources load type.
	/// </summary>
	public Dictionary<FoilType, Material> _foilMaterials = new Dictionary<FoilType, Material>();

	/// <summary>
	/// Uses Dictionary.Add, so a second call throws on the duplicate keys.
	/// </summary>
	public void Initialize()
	{
		if (ManagerSingleton<ResourceManager>.instance._resourceLoadType == ResourceLoadType.Resources)
		{
			_foilMaterials.Add(FoilType.COSMOS, (Material)Resources.Load("CardArt/Materials/HoloFoil_Cosmos_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.CRACKEDICE, (Material)Resources.Load("CardArt/Materials/HoloFoil_CrackedIce_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.FLATSILVER, (Material)Resources.Load("CardArt/Materials/HoloFoil_FlatSilver_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.GALAXY, (Material)Resources.Load("CardArt/Materials/HoloFoil_Galaxy_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.RAINBOW, (Material)Resources.Load("CardArt/Materials/HoloFoil_Rainbow_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.SQUARES, (Material)Resources.Load("CardArt/Materials/HoloFoil_Squares_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.SUNLAVA, (Material)Resources.Load("CardArt/Materials/HoloFoil_SunLava", typeof(Material)));
			_foilMaterials.Add(FoilType.THATCH, (Material)Resources.Load("CardArt/Materials/HoloFoil_Thatch_Mat", typeof(Material)));
			_foilMaterials.Add(FoilType.TINSEL, (Material)Resources.Load("CardArt/Materials/HoloFoil_Tinsel_Mat", typeof(Material)));
		}
	}

	/// <summary>
	/// Matches substrings anywhere in valID. Example: "133" contains "33" and returns SUNLAVA,
	/// while "12" returns NONE. A null valID throws.
	/// </summary>
	public FoilType IsFoilCard(string valID)
	{
		if (valID.Contains("81") || valID.Contains("33") || valID.Contains("47") || valID.Contains("40") || valID.Contains("86") || valID.Contains("99") || valID.Contains("45") || valID.Contains("60") || valID.Contains("88") || valID.Contains("53") || valID.Contains("74") || valID.Contains("60") || valID.Contains("58"))
		{
			return FoilType.SUNLAVA;
		}
		return FoilType.NONE;
	}
}

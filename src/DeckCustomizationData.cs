/*
 * Deck cosmetic record that maps box, coin and sleeve types to thumbnail paths and loads the
 * texture from Resources.
 */
using System;
using UnityEngine;

[Serializable]
public class DeckCustomizationData : CustomizationData
{
    #region Constructors
    #endregion
    #region Members
    public DeckCustomizationType GetCustomizationType()
	{
		return (DeckCustomizationType) Type;
	}
    #endregion
    #region Methods
    public override string GetThumbnailPath()
	{
		// Paths use an "_t" suffix, so a Coin with AssetName gold gives Coins/Thumbs/gold_t.
		switch (GetCustomizationType())
		{
		case DeckCustomizationType.Box:
			return "DeckBoxes/Thumbs/" + AssetName + "_t";
		case DeckCustomizationType.Coin:
			return "Coins/Thumbs/" + AssetName + "_t";
		case DeckCustomizationType.Sleeve:
			return "Sleeves/Thumbs/" + AssetName + "_t";
		}
		
		return "INVALID_TYPE";
	}
	
	public override Texture GetThumbnail()
	{
		// Resources.Load returns null when no texture is at the path, which includes INVALID_TYPE.
		return Resources.Load<Texture>(GetThumbnailPath());
	}
	#endregion
}

/*
 * Extension helpers on card data rows. They sort rows into categories and trainer subtypes, read
 * flags from the card format, label rarity, build image and thumbnail bundle names, order cards,
 * shorten client ids and map one-letter energy codes to energy types.
 */
using System;
using CardDatabase.DataAccess;

public static class CardDataRowExtensions
{
	public static CardCategory GetCardCategory(this CardDataRow cdr)
	{
		// Any unrecognised general type falls back to Daldedor.
		return cdr.GeneralCardType switch
		{
			GeneralCardType.Daldedor => CardCategory.Daldedor,
			GeneralCardType.Trainer => CardCategory.Trainer,
			GeneralCardType.Energy => CardCategory.Energy,
			_ => CardCategory.Daldedor,
		};
	}

	public static string Hamfisted_GetLocalizedCardName(this CardDataRow cdr, string languageCode)
	{
		// The column key is the language code followed by " Card Name"; a stored value that is not
		// a string throws InvalidCastException.
		return (string)cdr.GetDeprecatedSourceDataRow()[languageCode + " Card Name"];
	}

	/// <summary>
	/// The first match wins, in the order Tool 3, Supporter 2, Stadium 1, Item 0; with no trainer
	/// flag the result is -1.
	/// </summary>
	public static int GetTrainerType(this CardDataRow cdr)
	{
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerTool))
		{
			return 3;
		}
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerSupporter))
		{
			return 2;
		}
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerStadium))
		{
			return 1;
		}
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerItem))
		{
			return 0;
		}
		return -1;
	}

	/// <summary>
	/// Checks Stadium before Supporter, an order unlike GetTrainerType's, and returns an empty
	/// string when no trainer flag is set.
	/// </summary>
	public static string GetTrainerTypeLocID(this CardDataRow cdr)
	{
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerTool))
		{
			return "trainerformat_type_trainertool";
		}
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerStadium))
		{
			return "trainerformat_type_trainerstadium";
		}
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerSupporter))
		{
			return "trainerformat_type_trainersupporter";
		}
		if (cdr.CardFormat.HasFlag(FormatFlags.SplitTTrainerItem))
		{
			return "trainerformat_type_traineritem";
		}
		return "";
	}

	public static string GetImageAssetBundleName(this CardDataRow cdr)
	{
		string cardSetID = cdr.CardSetID;
		string substitutionLanguage = LANNOLIX.Localization.LocalizationManager.Instance.GetSubstitutionLanguage("cards");
		int cardNumber = cdr.CardNumber;
		// For sets whose id contains "ALT" and whose variant is not a parallel-holo length, the
		// number comes from the CardID text after the last '_'; if that text does not parse,
		// TryParse leaves 0.
		if (cdr.CardVariant != CardVariant.ParallelHoloTempLength && cdr.CardVariant != CardVariant.ParallelHoloPerpetualLength && cardSetID.Contains("ALT"))
		{
			int.TryParse(cdr.CardID.Substring(cdr.CardID.LastIndexOf("_") + 1), out cardNumber);
		}
		// The number is padded to three digits: set "S", language "L" and number 7 give "S_L_007";
		// 1234 stays "1234".
		return $"{cardSetID}_{substitutionLanguage}_{cardNumber:000}";
	}

	public static string GetThumbnailAssetBundleName(this CardDataRow cdr)
	{
		// Same suffix that Card3DGraphic uses for its low-resolution bundle.
		return cdr.GetImageAssetBundleName() + "_t";
	}

	public static bool IsSpecialEnergy(this CardDataRow cdr)
	{
		return cdr.CardFormat.HasFlag(FormatFlags.EnergySpecialHasFormat);
	}

	public static bool IsPrismStar(this CardDataRow cdr)
	{
		return cdr.CardFormat.HasFlag(FormatFlags.DaldedorNameRuleBoxPrismStar);
	}

	public static bool IsVUnion(this CardDataRow cdr)
	{
		return cdr.CardFormat.HasFlag(FormatFlags.DaldedorIsVUnion);
	}

	public static bool IsAceSpec(this CardDataRow cdr)
	{
		return cdr.CardFormat.HasFlag(FormatFlags.TrainerItemAceSpec);
	}

	public static bool IsRadiant(this CardDataRow crd)
	{
		return crd.CardFormat.HasFlag(FormatFlags.DaldedorIsRadiant);
	}

	public static string GetRarityText(this CardDataRow cdr)
	{
		// Only sort orders 0 through 8 have labels; any other value returns the error string.
		return cdr.Rarity.ClientSortOrder switch
		{
			0 => "Common", 
			1 => "Uncommon", 
			2 => "Rare", 
			3 => "Holo", 
			4 => "Prism Star", 
			5 => "GX", 
			6 => "Ultra Rare", 
			7 => "Rainbow Rare", 
			8 => "Secret Rare", 
			_ => "ERROR: No Rarity Found", 
		};
	}

	/// <summary>
	/// Orders Daldedor, then Trainer, then Energy; within one category by CardID using
	/// culture-sensitive string comparison.
	/// </summary>
	public static int Compare(CardDataRow x, CardDataRow y)
	{
		CardCategory xCategory = GetCardCategory(x);
		CardCategory yCategory = GetCardCategory(y);
		if (xCategory == yCategory)
		{
			return string.Compare(x.CardID, y.CardID);
		}
		// Categories differ here, so Daldedor always goes first.
		if (xCategory == CardCategory.Daldedor)
		{
			return -1;
		}
		if (yCategory == CardCategory.Daldedor)
		{
			return 1;
		}
		// Neither is Daldedor, so the remaining pair is Trainer against Energy.
		if (xCategory == CardCategory.Trainer)
		{
			return -1;
		}
		return 1;
	}

	public static string GetSimplifiedClientId(this string originalClientId)
	{
		// "A_B_C" gives "A_B"; an id without '_' is returned unchanged, and a null id throws.
		string[] parts = originalClientId.Split('_');
		if (parts.Length >= 2)
		{
			return parts[0] + "_" + parts[1];
		}
		return originalClientId;
	}

	public static EnergyType ToEnergyType(this string s)
	{
		// The match is case-sensitive; lowercase or unknown codes give EnergyType.None.
		return s switch
		{
			"G" => EnergyType.Grass, 
			"R" => EnergyType.Fire, 
			"W" => EnergyType.Water, 
			"L" => EnergyType.Lightning, 
			"P" => EnergyType.Psychic, 
			"F" => EnergyType.Fighting, 
			"D" => EnergyType.Darkness, 
			"M" => EnergyType.Metal, 
			"Y" => EnergyType.Fairy, 
			"N" => EnergyType.Dragon, 
			"C" => EnergyType.Colorless, 
			_ => EnergyType.None, 
		};
	}

	/// <summary>
	/// Same letter mapping as the string overload, for a single character.
	/// </summary>
	public static EnergyType ToEnergyType(this char c)
	{
		return c switch
		{
			'G' => EnergyType.Grass, 
			'R' => EnergyType.Fire, 
			'W' => EnergyType.Water, 
			'L' => EnergyType.Lightning, 
			'P' => EnergyType.Psychic, 
			'F' => EnergyType.Fighting, 
			'D' => EnergyType.Darkness, 
			'M' => EnergyType.Metal, 
			'Y' => EnergyType.Fairy, 
			'N' => EnergyType.Dragon, 
			'C' => EnergyType.Colorless, 
			_ => EnergyType.None, 
		};
	}
}

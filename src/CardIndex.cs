/*
 * Serializable value identifier for a card, made of a set id string and a card id string. It
 * compares and hashes by both strings and maps known set ids to integers.
 */
using System;
using UnityEngine;

[Serializable]
public class CardIndex
{
	[HideInInspector]
	public string setI;

	public string cardI;

	public CardIndex()
	{
		setI = "";
		cardI = "";
	}

	/// <summary>
	/// Splits on '_': "bw1_12" gives ("bw1", "12"). Any exception is swallowed. Without an
	/// underscore setI is set and cardI stays null; a null id leaves both null.
	/// </summary>
	public CardIndex(string cardSourceId)
	{
		try
		{
			string[] idParts = cardSourceId.Split('_');
			setI = idParts[0];
			cardI = idParts[1];
		}
		catch
		{
		}
	}

	public CardIndex(string setI, string cardI)
	{
		this.setI = setI;
		this.cardI = cardI;
	}

	/// <summary>
	/// Case-insensitive through ToLower. Unknown set ids return -1, and a null setI throws.
	/// </summary>
	public int GetSetInt()
	{
		return setI.ToLower() switch
		{
			"bw1" => 5000, 
			"bw2" => 5001, 
			"bw3" => 5002, 
			"bw4" => 5003, 
			"bw5" => 5004, 
			"bw6" => 5005, 
			"bw7" => 5006, 
			"bw8" => 5007, 
			"bw9" => 5008, 
			"bw10" => 5009, 
			"bw11" => 5010, 
			"bwbsp" => 5010, 
			"xy0" => 5100, 
			"xy1" => 5101, 
			"xy2" => 5102, 
			"xy3" => 5103, 
			"xy4" => 5104, 
			"xy5" => 5105, 
			"xy6" => 5106, 
			"xy7" => 5107, 
			"xy8" => 5108, 
			"xy9" => 5109, 
			"xy10" => 5110, 
			"xy11" => 5111, 
			"xy12" => 5112, 
			"xybsp" => 5113, 
			"sm0" => 6000, 
			"sm1" => 6001, 
			"sm2" => 6002, 
			"sm3" => 6003, 
			"sm3-5" => 6004, 
			"sm4" => 6005, 
			"sm5" => 6006, 
			"sm6" => 6007, 
			"sm7" => 6008, 
			"sm7-5" => 6009, 
			"sm8" => 6010, 
			"sm9" => 6011, 
			"sm10" => 6012, 
			"sm11" => 6013, 
			"sm11-5" => 6014, 
			"sm12" => 6015, 
			"smbsp" => 6016, 
			"swsh1" => 7001, 
			"swsh2" => 7002, 
			"swsh3" => 7003, 
			"swsh3-5" => 7004, 
			"swsh4" => 7005, 
			"swsh4-5" => 7006, 
			"swsh5" => 7007, 
			"swsh6" => 7008, 
			"swsh7" => 7009, 
			"swsh8" => 7010, 
			"swshbsp" => 7040, 
			_ => -1, 
		};
	}

	/// <summary>
	/// Hashes by value from setI and cardI, consistent with Equals.
	/// </summary>
	public override int GetHashCode()
	{
		// A null part contributes 0, matching operator == treating two nulls as equal.
		return unchecked((setI?.GetHashCode() ?? 0) * 31 + (cardI?.GetHashCode() ?? 0));
	}

	public override bool Equals(object obj)
	{
		// The cast throws for an object that is not a CardIndex. A null obj returns false.
		return this == (CardIndex)obj;
	}

	public static bool operator ==(CardIndex A, CardIndex B)
	{
		// Two null references are equal; one null is not. Otherwise both strings must match
		// ordinally.
		if ((object)A == null || (object)B == null)
		{
			return (object)A == null && (object)B == null;
		}
		return A.setI == B.setI && A.cardI == B.cardI;
	}

	public static bool operator !=(CardIndex A, CardIndex B)
	{
		if ((object)A == null || (object)B == null)
		{
			return (object)A != null || (object)B != null;
		}
		return A.setI != B.setI || A.cardI != B.cardI;
	}

	/// <summary>
	/// Formats as "(bw1, 12)".
	/// </summary>
	public override string ToString()
	{
		return "(" + setI + ", " + cardI + ")";
	}
}

/*
 * ScriptableObject asset describing an attack: display text, base damage, energy costs per type
 * and targeted board positions.
 */
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

[CreateAssetMenu(fileName = "AttackDefinition", menuName = "Pokémon/Attacks/Attack Definition", order = 1)]
public class AttackDefinition : ScriptableObject
{
	public string DisplayName;

	public string Description;

	public int BaseDamage;

	public List<EnergyCost> Cost = new List<EnergyCost>();

	public List<BoardPos> Targets = new List<BoardPos>();

	/// <summary>
	/// Returns the amount of the first Cost entry whose type matches, so duplicate entries after it
	/// are ignored; returns 0 when no entry matches.
	/// </summary>
	public int GetCostForEnergyType(CardData_Energy.EnergyType type)
	{
		foreach (EnergyCost item in Cost)
		{
			if (item.type == type)
			{
				return item.amount;
			}
		}
		return 0;
	}
}

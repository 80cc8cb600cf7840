/*
 * Asset for a creature card, with HP, weakness, resistance, retreat cost, attacks and an ability.
 * It inherits energyType from CardData_Energy, but reports cardType DALDEDOR.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CardData_Daldedor", menuName = "Pokémon/Card/Pokémon", order = 1)]
public class CardData_Daldedor : CardData_Energy
{
	public int MaxHP = 50;

	public EnergyType Weakness = EnergyType.none;

	public EnergyType Resistance = EnergyType.none;

	public int RetreatCost;

	public List<AttackDefinition> Attacks = new List<AttackDefinition>();

	public AbilityDefinition Ability;

	public override CardType cardType => CardType.DALDEDOR;
}

/*
 * Asset for an energy card. In EnergyType, none is -1, so grass is 0 and count equals 11, the
 * number of real types.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CardData_Energy", menuName = "Pokémon/Card/Energy", order = 2)]
public class CardData_Energy : CardData
{
	public enum EnergyType
	{
		none = -1,
		grass,
		fire,
		water,
		lightning,
		fighting,
		psychic,
		darkness,
		metal,
		dragon,
		fairy,
		colorless,
		count
	}

	public override CardType cardType => CardType.ENERGY;

	public EnergyType energyType = EnergyType.none;
}

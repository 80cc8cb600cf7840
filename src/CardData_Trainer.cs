/*
 * Asset for a trainer card, with its subtype of item, tool, stadium or support.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CardData_Trainer", menuName = "Pokémon/Card/Trainer", order = 3)]
public class CardData_Trainer : CardData
{
	public enum TrainerType
	{
		ITEM,
		TOOL,
		STADIUM,
		SUPPORT
	}

	public TrainerType trainerType;

	public override CardType cardType => CardType.TRAINER;
}

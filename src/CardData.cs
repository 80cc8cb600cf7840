/*
 * Abstract base for card assets, giving each card a CardIndex and a type.
 */
using UnityEngine;

public abstract class CardData : ScriptableObject
{
	public enum CardType
	{
		DALDEDOR,
		ENERGY,
		TRAINER
	}

	[HideInInspector]
	public CardIndex cardIndex = new CardIndex();

	public abstract CardType cardType { get; }
}

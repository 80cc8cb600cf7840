/*
 * Serialized deck list served as a queue that refills when it is exhausted, so cards repeat in
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DeckData
{
	[SerializeField]
	public CardIndex[] cards;

	private Queue<CardIndex> cardQueue;

	public void Init()
	{
		cardQueue = new Queue<CardIndex>(cards.Length);
		for (int i = 0; i < cards.Length; i++)
		{
			cardQueue.Enqueue(cards[i]);
		}
	}

	public CardIndex GetNextCard()
	{
		// Returns an empty CardIndex if Init never ran or the queue is empty.
		if (cardQueue == null || cardQueue.Count <= 0)
		{
			return new CardIndex();
		}
		CardIndex result = cardQueue.Dequeue();
		// Refills after the last card, so the next call starts again from cards[0].
		if (cardQueue.Count == 0)
		{
			Init();
		}
		return result;
	}
}

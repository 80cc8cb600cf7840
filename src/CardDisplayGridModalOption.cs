/*
 * Lays out a list of cards in a grid of stack slots. Setup clears any earlier content and makes
 * one slot per card. A coroutine then parks the cards on the match's temporary mover and moves
 * them into their slots one by one, with shorter waits each time. The Reorganize methods run
 * filters to pull out some cards, reset the rest and regroup them into one slot per archetype ID,
 * assigned a frame later. Cleanup stops the staggered motion, despawns cards or returns them to
 * their owners, refreshes the slots and scrolls back to the top.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CardDisplayGridModalOption : ModalDrawerOption
{
	#region Public Behavior

	public class CardDisplayGridSetupData : ModalOptionSetupData
	{
		public List<Card3D> Cards;
		public bool ShowSlotIndices;
		public MoverType MoverType;
		public bool FaceUp = true;
		public bool ReverseSourceOrder = true;

		public CardDisplayGridSetupData(List<Card3D> cards, MoverType moverType, bool faceUp = true, bool reverseSourceOrder = true, bool showSlotIndices = false)
		{
			Cards = cards;
			FaceUp = faceUp;
			MoverType = moverType;
			ReverseSourceOrder = reverseSourceOrder;
			ShowSlotIndices = showSlotIndices;
		}
		public override ModalDrawerEntryType EntryType()
		{
			return ModalDrawerEntryType.CardGrid;
		}
	}
	// Given a list of cards, appropriately arrange the cards so selected button presentation looks tasteful
	// All cards added to the grid have their cardmovertype set to faceup/facedown
	public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
	{
		// Cleanup runs first, so earlier cards are given back using the old reverseSortOrder and
		// mover type before this data replaces them.
		Cleanup();
		var cardGridSetupData = (CardDisplayGridSetupData)setupData;
		var count = cardGridSetupData.Cards.Count;

		// Must be set before ShowNumStacks, because new and reused stacks take currentType.
		currentType = cardGridSetupData.MoverType;
		reverseSortOrder = cardGridSetupData.ReverseSourceOrder;
		isFaceUp = cardGridSetupData.FaceUp;
		showSlotIndices = cardGridSetupData.ShowSlotIndices;
		ShowNumStacks(count, cardGridSetupData.FaceUp);

		for (var i = 0; i < count; i++)
		{
			allHeldCards.Add(cardGridSetupData.Cards[i]);
		}

		// GetRange is safe because ShowNumStacks just made at least count stacks. allHeldCards
		// itself is passed, so any reversal inside the coroutine reorders the held list.
		var numberCorrector = SetMoversOverTime(allHeldCards, createdStacks.GetRange(0, allHeldCards.Count));
		// Runs on the shared AnywhereCoroutine host rather than this component, so the handle is
		// kept for StopIncrementalCardMotionCoroutine. The coroutine runs up to its first wait
		// during this call.
		IncrementalMoverSetRoutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(numberCorrector);
	}

	public void ShowAllCardsUnstacked()
	{
		ShowNumStacks(allHeldCards.Count, isFaceUp);
		var index = 0;
		foreach (var card in allHeldCards)
		{
			// A null card does not use up a slot, so every card after it moves down one index.
			if(card == null)
            {
				continue;
            }
			
			card.positioner.SetMover(createdStacks[index]);
			index++;
		}
	}

	public List<BasicUiStackMover> GetCardStackList()
	{
		// Returns the internal list, including inactive stacks beyond the current count.
		return createdStacks;
	}

	public override void Cleanup()
	{
		StopIncrementalCardMotionCoroutine();

		// SetMoversOverTime already reversed this same list when reverseSortOrder was set, so this
		// puts the cards back in their source order.
		if (reverseSortOrder)
		{
			allHeldCards.Reverse();
		}
		
		for(int i = allHeldCards.Count - 1; i >= 0; i--)
		{
			// A card is despawned when destroyCardsOnEnd is set or the card has no owner.
			// Otherwise its animations stop, its last mover type is forced to this grid's type,
			// and it returns to its owner.
			if (destroyCardsOnEnd || (allHeldCards[i] != null && allHeldCards[i].owner == null))
				ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(allHeldCards[i]);
			else
			{
				allHeldCards[i]?.positioner.StopAllAnimations();
				allHeldCards[i]?.positioner.ForceOverrideLastMoverType(currentType);
				allHeldCards[i]?.ReturnToOwner();
			}
		}

		foreach (var basicMover in createdStacks)
		{
			basicMover.Refresh();
		}

		allHeldCards.Clear();
		// Scrolls the content back to the top for the next setup.
		contentParent.SetAnchoredPosY(0f);
	}
	#endregion

	#region Private Behavior

	// Inspector 
	[Header("Prefab References")]
	[SerializeField]
	BasicUiStackMover stackMoverPrefab;
	[Header("Internal References")]
	[SerializeField]
	RectTransform contentParent;
	[SerializeField]
	bool destroyCardsOnEnd;

	Coroutine IncrementalMoverSetRoutine;
	MoverType currentType;
	// Internal
	List<BasicUiStackMover> createdStacks = new List<BasicUiStackMover>();
	List<Card3D> allHeldCards = new List<Card3D>();
	bool isFaceUp = true;
	bool reverseSortOrder = true;
	bool showSlotIndices;

	/// <summary>
	/// The stack pool only grows. For example, with 3 stacks and a request for 5, two are created
	/// and all five are set up active. A later request for 2 activates the first two and calls
	/// Setup(false) on the other three.
	/// </summary>
	private void ShowNumStacks(int numActiveStacks, bool faceup)
	{
		while (createdStacks.Count < numActiveStacks)
		{
			var newMover = Instantiate(stackMoverPrefab, contentParent);
			newMover.SetMoverType(currentType);
			createdStacks.Add(newMover);
		}

		int i = 0;
		for(i = 0; i < numActiveStacks; i++)
		{
			createdStacks[i].SetMoverType(currentType);
			createdStacks[i].Setup(true);
			SetStackFacing(faceup, i);
			if (showSlotIndices)
				createdStacks[i].ShowSlotIndex(i);
			else
				createdStacks[i].HideSlotIndex();
		}
		for (; i < createdStacks.Count; i++)
			createdStacks[i].Setup(false);

		// Forces the layout to update now, so slot positions are correct before any card targets
		// them this frame. A GridLayoutGroup must be on this object.
		RebuildGridLayout();
	}

	private void RebuildGridLayout()
	{
		var grid = GetComponent<GridLayoutGroup>();
		LayoutRebuilder.ForceRebuildLayoutImmediate(grid.transform as RectTransform);
		grid.CalculateLayoutInputHorizontal();
		grid.CalculateLayoutInputVertical();
		
	}

	private void SetStackFacing(bool faceup, int setupIndex)
	{
		// A face-down slot is turned 180 degrees about Y and pushed back 0.15 in local z. Its
		// anchored position is also reset.
		createdStacks[setupIndex].transform.localRotation = Quaternion.Euler(0f, faceup ? 0f : 180f, 0f);
		(createdStacks[setupIndex].transform as RectTransform).anchoredPosition = Vector3.zero;
		createdStacks[setupIndex].transform.localPosition = new Vector3(0, 0, faceup ? 0f : -0.15f);
	}

	public List<Card3D> ReorganizeCardsWithFilters(List<CardGroupFilterProcess> filters)
	{
		StopIncrementalCardMotionCoroutine();
		
		var includedCards = new List<Card3D>();
		// Each filter gets what the previous one left. For example, with 10 cards, if filter A
		// takes 2 and filter B takes 3 of the remaining 8, then 5 cards are returned and 5 are
		// sorted into stacks.
		var moreCardsToSort = new List<Card3D>(allHeldCards);

		foreach (var filter in filters)
		{
			filter(moreCardsToSort, out var more, out var included);
			moreCardsToSort = more;
			includedCards.AddRange(included);
		}

		// Covers every held card, including the ones the filters took out, so those are also
		// detached with a cleared history.
		foreach (var card in allHeldCards)
		{
			if (card != null)
			{
				card.positioner.StopAllAnimations();
				card.positioner.ClearHistory();
				card.positioner.SetParent(null); // Be sure to ignore client-side history movement which may have happened!
			}
		}

		// Included cards get no slot here; the caller receives them.
		SortCardsIntoStacks(moreCardsToSort);
		return includedCards;
	}

	public List<Card3D> ReorganizeCardsWithFilter(CardGroupFilterProcess filter)
	{
		StopIncrementalCardMotionCoroutine();

		var includedCards = new List<Card3D>();
		// The out parameter replaces the empty list created above.
		filter(allHeldCards, out var morecardstosort, out includedCards);

		foreach (var card in allHeldCards)
		{
			if (card != null)
			{
				card.positioner.StopAllAnimations();
				card.positioner.ClearHistory();
				card.positioner.SetParent(null); // Be sure to ignore client-side history movement which may have happened!
			}
		}

		SortCardsIntoStacks(morecardstosort);
		return includedCards;
	}

	private void SortCardsIntoStacks(List<Card3D> cards)
	{
		// Each archetype gets one slot, and slot order follows the dictionary's key order.
		var groupedCards = GroupCardsByArchetype(cards);
		var keys = groupedCards.Keys.ToList();
		var numValidStacks = keys.Count;
		ShowNumStacks(numValidStacks, isFaceUp);
		// Started on this component, not on the shared host, so StopIncrementalCardMotionCoroutine
		// does not stop it.
		StartCoroutine(AssignValidStacksToSlots(numValidStacks, groupedCards, keys));
	}

	private IEnumerator AssignValidStacksToSlots(int numStacks, Dictionary<int, List<Card3D>> groupedCards, List<int> keys)
	{
		yield return null; // Must wait to allow stack number to be processed on PrefabSpawn's pool return call frame
		for (var stack = 0; stack < numStacks; stack++)
		{
			var stackCount = groupedCards[keys[stack]].Count;
			for (var card = 0; card < stackCount; card++)
			{
				if (groupedCards[keys[stack]][card] != null)
					groupedCards[keys[stack]][card].positioner.SetMover(createdStacks[stack]);
			}
		}
	}

	private Dictionary<int, List<Card3D>> GroupCardsByArchetype(List<Card3D> cards)
	{
		var cardArchetypeStackMap = new Dictionary<int, List<Card3D>>();
		foreach (var card in cards)
		{
			if (cardArchetypeStackMap.ContainsKey(card.cardDataRow.ArchetypeID))
			{
				cardArchetypeStackMap[card.cardDataRow.ArchetypeID].Add(card);
			}
			else
			{
				cardArchetypeStackMap.Add(card.cardDataRow.ArchetypeID, new List<Card3D> { card });
			}
		}

		return cardArchetypeStackMap;
	}

	private void StopIncrementalCardMotionCoroutine()
	{
		if (IncrementalMoverSetRoutine != null)
		{
			LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StopCoroutine(IncrementalMoverSetRoutine);
			IncrementalMoverSetRoutine = null;
		}
	}

	/// <summary>
	/// Every card is first parked on the match's temporary mover, so each one travels from there
	/// into its slot.
	/// </summary>
	IEnumerator SetMoversOverTime(List<Card3D> cards, List<BasicUiStackMover> movers)
	{
		foreach(var card in cards)
		{
			if(card != null)
				card.positioner.SetMover(MonoSingleton<MatchManager>.instance.TempOffloadMover);
		}

		if (reverseSortOrder)
		{
			cards.Reverse();
		}

		var numCards = cards.Count;
		var initialDelay = MonoSingleton<MatchManager>.instance.paths.initDelayBetweenCards;
		var decay = MonoSingleton<MatchManager>.instance.paths.subtractFromDelayPerCard;
		var delayTime = initialDelay;
		var i = 0;
		for (; i < numCards; i++)
		{
			if (cards[i])
			{
				// On a face-down grid, each slot faces the way its card is visually revealed, so
				// revealed cards still show face up.
				if(!isFaceUp)
					SetStackFacing(cards[i].visuallyRevealed, i);
				
				cards[i].positioner.SetMover(movers[i]);
				// The wait shrinks by the decay for each card. For example, with a start of 0.1
				// and a decay of 0.02, the waits are 0.1, 0.08, 0.06, 0.04 and 0.02. At index 5
				// the delay reaches 0 and the loop breaks. Null cards are skipped with no wait.
				delayTime = initialDelay - (i * decay);
				if (delayTime <= 0)
					break;
				yield return new WaitForSeconds(delayTime);
			}
		}
		
		// Starts at the index where the loop broke off, so that card's mover is set again. All
		// remaining cards are placed at once.
		for (; i < numCards; i++)
		{
			if (cards[i] != null)
			{
				if(!isFaceUp)
					SetStackFacing(cards[i].visuallyRevealed, i);
				cards[i].positioner.SetMover(movers[i]);
			}
		}
		
		RebuildGridLayout();
		// Clears the handle so a later stop call does not target a routine that has finished.
		IncrementalMoverSetRoutine = null;
	}
	#endregion
}

using System.Collections.Generic;
using System.Linq;
using CardDatabase.DataAccess;
using RainierShared;
using Rainier.Deck.DeckValidation;
using static SharedSDKUtils.DeckValidation.DeckValidationService;
using LANNOLIX.Commands;
using LANNOLIX.Data;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lists one deck's cards as pooled stub entries, either for the selected category or for the whole
/// deck in type-then-name order, and serves as the adjacency source for the big-card overlay's
/// previous/next browsing.
/// </summary>
public class ModifiedDeckPanel : MonoBehaviour, IAdjacentArchetypeCardStackProvider
{
	public ScrollRect ScrollRect
	{
		get { return scroller; }
	}

	private bool allowAddingCards = true;
	[SerializeField] private CardStubParts cardStackPrefab;
	[SerializeField] private Transform contentParent;				//the parent we spawn new card entries under
	[SerializeField] private DeckValidityDrawer deckValidityDrawer; //the controller that manages the deck validity graphic over the panel
	[SerializeField] private GlobalCategorySelector cardCategorySelector;       //the controller for selecting the category of card we're looking at for this deck
	[SerializeField] private ScrollRect scroller;                   // scrollrect component
	[SerializeField] private RectTransform scrollerContent;         // scrollrect content component, used for resetting the scroller anchored position
	[SerializeField] private AddCardOverlayManager addCardOverlay;	//the overlay where you can add more cards of this type to the deck
	[SerializeField] private GameObject emptyDeckMessage;           //the overlay that covers the deck and tells the player to add cards to get started
	[SerializeField] private CardDropTarget cardDropTarget;			// Card drop target

	private List<CardStubParts> spawnedStackObjs = new List<CardStubParts>();   // our pool of all cards (active and inactive)
	private DataRowDeck currDeck;   //the deck we're currently displaying
	private List<CardStubParts> activeStacks;       //the card entries we have spawned and arranged in the menu
	private List<ArchetypeDBCards> cardEntries = new List<ArchetypeDBCards>();      //all of the entries we have in the menu
	int focusDelayTarget = 2;
	private HashSet<string> invalidCardsLookup = new HashSet<string>(); // Collection of card ids that are invalid for this deck.
	private DeckValidPackage validation = new DeckValidPackage();   //how this deck validates
	private Transform dragParent;

	private AnimationCurve autoScrollCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

	private string focusCardId;
	private bool focusOnLastAdd = false;
	private int focusDelay = 0;

	/// <summary>
	/// Save off the deck stats, then build actual stacks for each archetype card in the deck
	/// </summary>
	/// <param name="deck"></param>
	public void SetupWithDeck(DataRowDeck deck, bool allowAdding = true, Transform dragParent = null)
	{
		allowAddingCards = allowAdding;
		currDeck = deck;
		this.dragParent = dragParent;

		if (cardCategorySelector)
		{
			// Removing before adding keeps repeated SetupWithDeck calls from registering the same
			// callbacks twice.
			cardCategorySelector.RemoveCategoryChangedCallback(PopulateForCategory);
			cardCategorySelector.RemoveCategoryChangedCallback(CloseAllOverylayOnCategory);

			cardCategorySelector.AddCategoryChangedCallback(PopulateForCategory);
			cardCategorySelector.AddCategoryChangedCallback(CloseAllOverylayOnCategory);
		}

		ResetScrollview();

		Refresh();
	}

	private void CloseAllOverylayOnCategory(CardCategory category)
	{
		OverlayManager.instance.CloseAllOverlays();
	}

	/// <summary>
	/// Build list of card ids that are considered invalid for the current deck.
	/// </summary>
	private void BuildInvalidCardsLookup()
	{
		invalidCardsLookup.Clear();

		// Reset first, so a deck that now passes IsValid shows no errors left over from an earlier
		// validation.
		validation = default(DeckValidPackage);

		if (currDeck != null && currDeck.WorkingDeck != null && !currDeck.WorkingDeck.IsValid(HUBGameModeController.gameMode))
		{
			DeckValidationUtils.ValidateDeck(currDeck.WorkingDeck, DeckValidationManager.instance.CurrentFormat, out validation);
		}

		if (validation.entries != null)
		{
			foreach (var deckError in validation.entries)
			{
				// Errors without a card id still reach the validity drawer but mark no individual
				// stub.
				if (!string.IsNullOrEmpty(deckError.cardID) && !invalidCardsLookup.Contains(deckError.cardID))
				{
					invalidCardsLookup.Add(deckError.cardID);
				}
			}
		}
	}

	/// <summary>
	/// Turn the emptyDeckOverlay on/off, make sure there's enough entry GameObjects for everything, and disable anything extra.
	/// </summary>
	/// <param name="numStacks"></param>
	/// <returns></returns>
	private List<CardStubParts> ShowCorrectNumberOfStacks(int numStacks)
	{
		if ((emptyDeckMessage != null))
		{
			emptyDeckMessage.SetActive(numStacks == 0);
		}

		List<CardStubParts> retVal = new List<CardStubParts>(numStacks);

		// The pool only grows. Entries past numStacks are deactivated rather than destroyed so
		// later refreshes can reuse them.
		while (spawnedStackObjs.Count < numStacks)
		{
			var newEntry = Instantiate(cardStackPrefab, contentParent);
			// Right-click is wired once, at spawn time. The trigger's index is reassigned on every
			// populate so it always points into activeStacks.
			var rightClickTrigger = newEntry.gameObject.AddComponent<CustomClickTrigger>();
			rightClickTrigger.inputType = PointerEventData.InputButton.Right;
			rightClickTrigger.OnClick.AddListener(OnRightClickCard);
			spawnedStackObjs.Add(newEntry);
		}

		int totalLength = spawnedStackObjs.Count;
		int activeStacks = numStacks;
		for (int q = 0; q < activeStacks; q++)
		{
			spawnedStackObjs[q].gameObject.SetActive(true);
			retVal.Add(spawnedStackObjs[q]);
		}

		for (int q = activeStacks; q < totalLength; q++)
		{
			spawnedStackObjs[q].gameObject.SetActive(false);
		}

		return retVal;
	}

	/// <summary>
	/// The bounds check guards against a pooled entry keeping an index from a longer earlier list.
	/// Clicks are ignored while a card is being dragged in the editor.
	/// </summary>
	private void OnRightClickCard(CustomClickTrigger clickedTarget)
	{
		//Safety get out of here if the index is wrong.
		if (clickedTarget.index >= 0 &&
			clickedTarget.index < activeStacks.Count)
		{
			bool draggingaCard = HUBEditDeckController.IsEditorDragging;
			if (!draggingaCard)
			{
				activeStacks[clickedTarget.index].ForceClick();
			}
		}
	}

	/// <summary>
	/// Go through our deck, pull out all the cards in the current category and spawn menu entries for each one of them.
	/// 
	/// Note at the moment, this is set to maintain data about the deck the entire time we're here (even if we switch menus and modify cards) this might be problematic
	/// accross the entire DeckCreator flow
	/// </summary>
	/// <param name="cat"></param>
	private void PopulateForCategory(CardCategory cat)
	{
		ArchetypeDBCards[] cardsOfType = cat == CardCategory.All
			? FullDeckSortOrder()
			: currDeck.DeckStacks.Where(stack => stack.CardCategory() == cat).ToArray();
		// The index j lines up with i, so entry j in activeStacks shows cardsOfType[j] and
		// cardEntries[j].
		activeStacks = ShowCorrectNumberOfStacks(cardsOfType.Count());
		cardEntries.Clear();

		// Reads the validation that BuildInvalidCardsLookup filled, so Refresh must run that
		// first. A category change alone reuses the last result.
		PopulateDeckValidity();

		for (int i = 0, j = 0; i < cardsOfType.Length; ++i, ++j)
		{
			ArchetypeDBCards archetypeCardStack = cardsOfType[i];

			// Add missing archetype under the same stack.
			archetypeCardStack.AddMissingArchetypes();

			CardDataRow card = archetypeCardStack.GetPreferredDisplayCard(false);

			cardEntries.Add(archetypeCardStack);

			activeStacks[j].SetupStub(
				archetypeCardStack,
				allowAddingCards
					? Command.Obtain(card, addCardOverlay, (CardDataRow thisCard, AddCardOverlayManager overlay) =>
					{
						if (overlay && HUBEditDeckController.IsEditorDragging == false)
						{
							overlay.Setup(archetypeCardStack, AddCardOverlayManager.CardLocation.DECK);
						}
					}).Execute
					: Command.Obtain(this, card, ManagerSingleton<OverlayManager>.instance.bigCardOverlay, (ModifiedDeckPanel self, CardDataRow thisCard, BigCardOverlayController overlay) =>
					{
						if (overlay)
						{
							overlay.SetAdjacentProvider(self);
							overlay.Setup(archetypeCardStack);
						}
					}).Execute,
				CardStubParts.QuantityDisplayMode.DECK);

			activeStacks[j].SetupDrag(
				allowAddingCards,
				archetypeCardStack,
				dragParent,
				cardDropTarget,
				CardEditorDrag.CardDropAction.Remove
			);

			activeStacks[j].GetComponent<CustomClickTrigger>().index = j;

			// A stub is marked invalid for any one of three reasons: a validation error on its id,
			// a card not legal in the current game mode's format, or fewer owned copies than the
			// deck uses. The id is lowercased before the lookup, so matching relies on validation
			// ids being lowercase.
			if ((invalidCardsLookup != null && invalidCardsLookup.Contains(card.CardID.ToLower()))
				|| !DeckValidationUtils.IsCardValidForFormat(HUBGameModeController.gameMode.ToString().ToLower(), card)
				|| (archetypeCardStack.TotalOwnedQuantity() < archetypeCardStack.TotalDeckQuantity()))
			{
				activeStacks[j].SetInvalid();
			}
		}
	}

	private void PopulateDeckValidity()
	{
		if (deckValidityDrawer)
		{
			if (validation.entries != null && validation.entries.Length > 0)
			{
				deckValidityDrawer.InitializeDrawer(validation, DeckValidityDrawer.ValidationMode.Test);

				deckValidityDrawer.gameObject.SetActive(true);
			}
			else
			{
				deckValidityDrawer.gameObject.SetActive(false);
			}
		}
	}

	private ArchetypeDBCards[] FullDeckSortOrder()
	{
		// SortedList orders the groups by CardCategory value, and that fixes the order of the
		// sections in the All view.
		var categorySorted = new SortedList<CardCategory, List<ArchetypeDBCards>>();
		foreach (var cardStack in currDeck.DeckStacks)
		{
			if (categorySorted.ContainsKey(cardStack.CardCategory()))
			{
				categorySorted[cardStack.CardCategory()].Add(cardStack);
			}
			else
			{
				categorySorted.Add(cardStack.CardCategory(), new List<ArchetypeDBCards>{cardStack});
			}
		}

		// Within each grouping, sort elements together
		List<ArchetypeDBCards> daldedorCards;
		if (categorySorted.TryGetValue(CardCategory.Daldedor, out daldedorCards))
		{
			var daldedorOrganized = new SortedList<string, SortedList<string, ArchetypeDBCards>>();
			foreach (ArchetypeDBCards daldedorCard in daldedorCards)
			{
				// Pokémon are grouped by the part of BaseEvolution before the first '_'. A value
				// without '_' is used whole.
				string baseEvolution = string.IsNullOrEmpty(daldedorCard.BaseEvolution())
					? daldedorCard.LocalizedCardName()
					: daldedorCard.BaseEvolution().Split('_')[0];
				if (daldedorOrganized.ContainsKey(baseEvolution))
				{
					// Later members of a family are keyed by BaseEvolution plus archetypeId. The
					// first member is keyed by BaseEvolution alone. An entry whose key is already
					// present is silently dropped from the list.
					string currEvolutionKey = daldedorCard.BaseEvolution() + daldedorCard.archetypeId;
					if (!daldedorOrganized[baseEvolution].ContainsKey(currEvolutionKey))
					{
						daldedorOrganized[baseEvolution].Add(currEvolutionKey, daldedorCard);
					}
				}
				else
				{
					daldedorOrganized.Add(baseEvolution, new SortedList<string, ArchetypeDBCards>{{daldedorCard.BaseEvolution(), daldedorCard}});
				}
			}

			daldedorCards.Clear();
			daldedorCards.AddRange(
				daldedorOrganized.Values.OrderBy(e => e.First().Value.EnergySortIndex())
					.ThenBy(e => e.First().Value.LocalizedCardName(), System.StringComparer.InvariantCulture)
					.SelectMany(e => e.Values));
		}

		List<ArchetypeDBCards> trainerCards;
		if (categorySorted.TryGetValue(CardCategory.Trainer, out trainerCards))
		{
			trainerCards.Sort((A, B) =>
			{
				int typeComparision = A.TrainerType().CompareTo(B.TrainerType());
				if (typeComparision != 0) return typeComparision;

				return string.Compare(A.LocalizedCardName(), B.LocalizedCardName(), System.StringComparison.InvariantCulture);
			});
		}

		List<ArchetypeDBCards> energyCards;
		if (categorySorted.TryGetValue(CardCategory.Energy, out energyCards))
		{
			energyCards.Sort((A, B) =>
			{
				// Energy marked for the standard format sorts before all other energy, then by
				// name.
				int aStandard = A.CardFormat().HasFlag(FormatFlags.STD) ? 0 : 1;
				int bStandard = B.CardFormat().HasFlag(FormatFlags.STD) ? 0 : 1;
				if (aStandard != bStandard) return aStandard.CompareTo(bStandard);

				return string.Compare(A.LocalizedCardName(), B.LocalizedCardName(), System.StringComparison.InvariantCulture);
			});
		}

		// Serve up the results back
		return categorySorted.SelectMany(e => e.Value).ToArray();
	}

	/// <summary>
	/// Start a delay to focus on a card, to allow the menu to re-layout
	/// </summary>
	public void LateUpdate()
	{
		FocusOnAdd();
	}

	private void FocusOnAdd()
	{
		if (focusOnLastAdd)
		{
			++focusDelay;

			// Waiting focusDelayTarget LateUpdates (2) lets the layout place newly activated
			// entries before the scroll target's position is read.
			if (focusDelay >= focusDelayTarget)
			{
				var cardToFocus = GetCardButton(focusCardId);
				if (cardToFocus)
				{
					var cardRect = cardToFocus.GetComponent<RectTransform>();
					StartCoroutine(RectTransformExtensions.SmoothSnapToTarget(scroller, cardRect, autoScrollCurve));
				}
				focusOnLastAdd = false;
				// Focus is attempted once. If the card is not in the current view, the request is
				// dropped.
				focusCardId = string.Empty;
			}
		}
	}

	public void Refresh(bool focusLastAdd = false, string lastAddId = "")
	{
		BuildInvalidCardsLookup();

		PopulateForCategory(cardCategorySelector ? cardCategorySelector.CurrentVal : CardCategory.All);

		SetupCardFocus(focusLastAdd, lastAddId);
	}

	void ResetScrollview()
	{
		if (scroller && scrollerContent)
		{
			// Move back to top
			scrollerContent.anchoredPosition = Vector2.zero;
			// A normalized position of 1 is the top of a vertical ScrollRect.
			scroller.verticalNormalizedPosition = 1;
		}
	}

	void SetupCardFocus(bool focusLastAdd, string lastAddId)
	{
		focusOnLastAdd = focusLastAdd;
		focusCardId = lastAddId;
		focusDelay = 0;
	}

	public int GetCardIndex(ArchetypeDBCards cards)
	{
		return cardEntries.FindIndex(c => c.archetypeId == cards.archetypeId);
	}

	public IEnumerable<CardStubParts> GetActiveStacks()
	{
		return activeStacks;
	}

	public KeyValuePair<ArchetypeDBCards, int> GetPreviousCard(ArchetypeDBCards currentCard, int currentCardIndex)
	{
		if (cardEntries.Count < 1)
		{
			// An empty list returns a default card at index 0. Callers must check for this before
			// using the card.
			return new KeyValuePair<ArchetypeDBCards, int>(default(ArchetypeDBCards), 0);
		}

		int retIndex = currentCardIndex - 1;
		if (retIndex < 0)
		{
			// Wraps from the first entry to the last.
			retIndex = cardEntries.Count - 1;
		}

		return new KeyValuePair<ArchetypeDBCards, int>(cardEntries[retIndex], retIndex);
	}

	public KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentCard, int currentCardIndex)
	{
		if (cardEntries.Count < 1)
		{
			return new KeyValuePair<ArchetypeDBCards, int>(default(ArchetypeDBCards), 0);
		}

		int retIndex = -1;
		if (currentCardIndex >= cardEntries.Count)
		{ 
			retIndex = 0; 
		}
		else
		{
			ArchetypeDBCards currentCheckedCard = cardEntries[currentCardIndex];
			// If the list shifted so that a different card now sits at currentCardIndex, that card
			// counts as the next one and the index is not advanced.
			if (currentCheckedCard.archetypeId != currentCard.archetypeId)
			{
				retIndex = currentCardIndex; 
			}
			else
			{
				// Wraps from the last entry to the first.
				retIndex = (currentCardIndex + 1) % cardEntries.Count;
			}
		}

		return new KeyValuePair<ArchetypeDBCards, int>(cardEntries[retIndex], retIndex);
	}

	public CardStubParts GetCardButton(string id)
	{
		if (id == null)
		{
			return null;
		}

		foreach (CardStubParts stub in activeStacks)
		{
			// The comparison ignores case, unlike the lowercase lookup in PopulateForCategory.
			if (stub.cardId != null && stub.cardId.Equals(id, System.StringComparison.OrdinalIgnoreCase))
			{
				return stub;
			}
		}
		return null;
	}

	public void ToggleGridLayout(bool b)
	{
		GridLayoutGroup grid = contentParent.GetComponent<GridLayoutGroup>();
		grid.enabled = b;
	}

	public void SetFtueDrop(UnityAction ftueDrop)
	{
		cardDropTarget.SetFtueDrop(ftueDrop);
	}
}

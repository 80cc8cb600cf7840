/*
 * Decides which card sources can still be picked in a selection and pushes the result onto their
 * slots. Setup stores the selection state in static fields shared by every call. Cleanup nulls the
 * lists and maps, after which both UpdateCardSelectability overloads return early. One overload
 * walks archetype ids and tests the first entity id of each stack; the other tests individual card
 * addresses. Each test checks the groups for room and a matching valid option. Where unique data
 * applies, it also checks that no semicolon-separated entry repeats among the candidate and the
 * already selected cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using UnityEngine;

public static class CardSelectionRefreshHelper {
	private static bool darkenUnselectable = true;
	private static bool exclusiveGroupings;
	private static int[] cardSourceIdList;
	private static List<CardAddress> cardSourceAddressList;
	private static List<SelectionGroup> groupedValidOptions;
	private static Dictionary<int, List<string>> stacks = new Dictionary<int, List<string>>();
	private static Dictionary<SelectionGroup, Dictionary<string, string>> uniqueDataMap = new Dictionary<SelectionGroup, Dictionary<string, string>>();

	public static void Setup(bool darken,
		bool exclusive, 
		int[] cardSourceIds,
		List<CardAddress> cardSourceAddresses,
		List<SelectionGroup> groupedValidOptionsList,
		Dictionary<int, List<string>> cardStacks,
		Dictionary<SelectionGroup, Dictionary<string, string>> uniqueDataMapping) {
		darkenUnselectable = darken;
		exclusiveGroupings = exclusive;
		cardSourceIdList = cardSourceIds;
		cardSourceAddressList = cardSourceAddresses;
		groupedValidOptions = groupedValidOptionsList;
		stacks = cardStacks;
		uniqueDataMap = uniqueDataMapping;
	}

	public static void Cleanup() {
		// The darken and exclusive flags keep their last values. The
		// address-based update returns early after cleanup.
		cardSourceIdList = null;
		cardSourceAddressList = null;
		groupedValidOptions = null;
		stacks = null;
		uniqueDataMap = null;
	}

	public static void UpdateCardSelectability(GetSlotByIDCallback getSlotByArchetypeID) {
		if (cardSourceIdList == null) return;
		for (var i = 0; i < cardSourceIdList.Length; i++) {
			var id = cardSourceIdList[i];
			var stackIsSelectable = false;
			// Every id in the list needs a stack entry or the indexer throws. Only the stack's
			// first entity is tested, and an empty stack stays unselectable.
			var stack = stacks[id];
			if (stack.Count > 0) {
				stackIsSelectable = CanCardBeAddedToAnyValidGroup(stack[0]);
			}

			var sourceSlot = getSlotByArchetypeID(id);
			// Ids with no slot are skipped.
			sourceSlot?.UpdateSelectability(stackIsSelectable, darkenUnselectable);
		}
	}

	public static void UpdateCardSelectability(GetSlotByAddressCallback getSlotByCardAddress) {
		if (cardSourceAddressList == null) return;
		for (var i = 0; i < cardSourceAddressList.Count; i++) {
			var address = cardSourceAddressList[i];
			var cardIsSelectable = CanCardBeAddedToAnyValidGroup(address.entityID);
			var sourceSlot = getSlotByCardAddress(address);
			sourceSlot?.UpdateSelectability(cardIsSelectable, darkenUnselectable);
		}
	}

	private static bool CanCardBeAddedToAnyValidGroup(string entityID) {
		if (exclusiveGroupings == false)
			return groupedValidOptions.Any(group => CanCardBeAddedToGroup(entityID, group));

		var isFirstGroup = true;
		// In exclusive mode, the first group that already holds a selection decides alone. For
		// example, with group A empty and group B holding one card, only B is tested. If no group
		// has selections, any group may accept.
		foreach (var group in groupedValidOptions) {
			if (group.selectedOptions.Count > 0) {
				isFirstGroup = false;
				return CanCardBeAddedToGroup(entityID, group);
			}
		}

		if (isFirstGroup)
			return groupedValidOptions.Any(group => CanCardBeAddedToGroup(entityID, group));

		return false;
	}

	public static bool CanCardBeAddedToGroup(string entityID, SelectionGroup group) {
		// A full group rejects every card.
		if (group.selectedOptions.Count >= group.maxAmount)
			return false;
		// This is a prefix match: any valid option whose entityID begins with the given id counts.
		var containsValidOption = group.validOptions.Any(validOption => validOption.entityID.StartsWith(entityID));
		//Check for unique data
		if (!containsValidOption || string.IsNullOrEmpty(group.validOptions[0].uniqueData)) 
			return containsValidOption;
		// One set is shared across the candidate and all selected cards, so any entry appearing
		// twice fails. For example, a candidate "red;big" with a selected "big" returns false.
		var uniqueEntries = new HashSet<string>();
		if (CanAddUniqueData(entityID, uniqueEntries, group)) {
			foreach (var selectedCard in group.selectedOptions) {
				if (!CanAddUniqueData(selectedCard.entityID, uniqueEntries, group))
					return false;
			}
		}
		else return false;

		return true;
	}

	/// <summary>
	/// A card with no mapping for this group returns false, which makes the whole group reject the
	/// candidate.
	/// </summary>
	private static bool CanAddUniqueData(string entityID, HashSet<string> uniqueEntries, SelectionGroup group) {
		//Has uniqueData
		if (uniqueDataMap.ContainsKey(group) &&
		    uniqueDataMap[group].ContainsKey(entityID)) {
			// Empty pieces are dropped, so "a;;b" yields "a" and "b".
			foreach (var uniqueEntry in uniqueDataMap[group][entityID].Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries)){
				if (!uniqueEntries.Contains(uniqueEntry)) {
					uniqueEntries.Add(uniqueEntry);
				}
				else {
					return false;
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Callers supply the slot lookup; a null result is tolerated by both update methods.
	/// </summary>
	public delegate ICardSelectionSourceSlot GetSlotByAddressCallback(CardAddress cardAddress);

	public delegate ICardSelectionSourceSlot GetSlotByIDCallback(int archetypeID);
}

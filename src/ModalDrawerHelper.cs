/*
 * Validates a deck against a format and turns each detected problem into a message option. The
 * format is lowercased for validation but passed unchanged to GetDeckSizeForFormat, which fills
 * the size argument of the two card-count messages. Messages follow a fixed order: not enough, too
 * many, over the per-card limit, then no basic. If none of these apply, one passed-validation
 * message is returned.
 */
using System.Collections.Generic;
using Rainier.Deck.DeckValidation;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using static SharedSDKUtils.DeckValidation.DeckValidationService;

public static class ModalDrawerHelper
{
	public static List<ModalDrawerOption.ModalOptionSetupData> GetDeckValidationDrawer(DeckInfo deck, string format)
	{
		// build the list
		List<ModalDrawerOption.ModalOptionSetupData> innertextModalOptionsData = new List<ModalDrawerOption.ModalOptionSetupData>();

		// list messages
		DeckValidPackage package;
		// The out parameter guarantees that package is assigned, and its hasError checks decide
		// each message below.
		DeckValidationUtils.ValidateDeck(deck, format.ToLower(), out package);
		// if not enough
		if (package.hasError(DeckValidState.DECK_NOT_ENOUGH_CARDS))
		{
			innertextModalOptionsData.Add(new SimpleMessageModalOption.SimpleMessageSetupData("deck_not_enough_cards", new object[] { DeckValidationUtils.GetDeckSizeForFormat(format) }));
		}
		// if too many
		if (package.hasError(DeckValidState.DECK_TOO_MANY_CARDS))
		{
			innertextModalOptionsData.Add(new SimpleMessageModalOption.SimpleMessageSetupData("deck_too_many_cards", new object[] { DeckValidationUtils.GetDeckSizeForFormat(format) }));
		}
		//if more than limit
		if (package.hasError(DeckValidState.DECK_TOO_MANY_ONE_CARD))
		{
			innertextModalOptionsData.Add(new SimpleMessageModalOption.SimpleMessageSetupData("deck_too_many_one_card", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId));
		}
		//if no basic pip
		if(package.hasError(DeckValidState.DECK_NO_BASIC))
		{
			innertextModalOptionsData.Add(new SimpleMessageModalOption.SimpleMessageSetupData("deck_no_basic", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId));
		}
		if (innertextModalOptionsData.Count == 0)
		{
			innertextModalOptionsData.Add(new SimpleMessageModalOption.SimpleMessageSetupData("deck_passed_validation", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId));
		}
		return innertextModalOptionsData;
	}
}

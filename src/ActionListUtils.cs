/*
 * Turns a card's match actions into pairs of card-database action rows and live match actions, and
 * sorts them for display. CompileAllActions pairs each usable action with its database row by
 * parsing its source ID. ExtractAttacksAndAbilities then splits that sequence into abilities and
 * attacks. CompilePassiveAndActiveAbilities builds rows for passive and triggered abilities, which
 * carry no live action. The GX helpers check an attack's name and the card's database format
 * flags.
 */
using System.Collections.Generic;
using RainierClientSDK;
using UnityEngine;
using MatchLogic;
using CardDatabase.DataAccess;
using System.Linq;

public static class ActionListUtils {
	/// <summary>
	/// Lazily evaluated: the database lookups and warnings run each time the returned sequence is
	/// enumerated, not when this method is called.
	/// </summary>
	public static IEnumerable<KeyValuePair<CardActionDataRow, MatchAction>> CompileAllActions(Card3D card) {
		// Out-of-play cards use activeUsableActions; cards in play use allPossibleUsable.
		return
			// Convert from MatchAction to KeyValuePair containing ActionInfo and SDK's action
			(MatchUtils.IsOutOfPlay(card.cardInfo.currentPos) ? card.cardInfo.activeUsableActions : card.cardInfo.allPossibleUsable).Select(action => {
				if (string.IsNullOrEmpty(action.actionSourceID)) {
					Debug.LogWarning("Action " + action.actionName + " doesn't have a valid actionSourceID to parse to an int: \"" + action.actionSourceID + "\".");
					// A (null, null) pair marks a rejected action so the Where below can drop it.
					return new KeyValuePair<CardActionDataRow, MatchAction>(null, null);
				}

				CardActionDataRow actionInfo = CardDatabaseManager.instance.TryGetActionFromDatabase(int.Parse(action.actionSourceID));
				if (actionInfo != null) {
					return new KeyValuePair<CardActionDataRow, MatchAction>(actionInfo, action);
				}

				Debug.LogWarning("Action " + action.actionName + " doesn't have a valid actionSourceID in action db.");
				return new KeyValuePair<CardActionDataRow, MatchAction>(null, null);
			})
			// Filter out entries whose ActionInfo or action is invalid
			.Where(action => action.Key != null && action.Value != null);
	}

	/// <summary>
	/// The pairs carry a null MatchAction, so unlike entries from CompileAllActions their Value
	/// must not be read. Only ability-type passives and triggers with a non-empty source ID are
	/// kept.
	/// </summary>
	public static List<KeyValuePair<CardActionDataRow, MatchAction>> CompilePassiveAndActiveAbilities(Card3D card) {
		var allPassivesAndActivedAbilities = new List<KeyValuePair<CardActionDataRow, MatchAction>>();
		foreach (PassiveAction passiveAction in card.cardInfo.allPassives) {
			if (passiveAction != null && passiveAction.actionType == ActionType.ACTION_TYPE_ABILITY && !string.IsNullOrEmpty(passiveAction.actionSourceID)) {
				CardActionDataRow actionInfo = CardDatabaseManager.instance.TryGetActionFromDatabase(int.Parse(passiveAction.actionSourceID));
				// Rows are compared by reference, so a database row shared by two actions yields
				// one entry. Passives come first, then triggers, each in source order.
				if (actionInfo != null && allPassivesAndActivedAbilities.All(x => x.Key != actionInfo)) {
					allPassivesAndActivedAbilities.Add(new KeyValuePair<CardActionDataRow, MatchAction>(actionInfo, null));
				}
			}
		}

		foreach (TriggeredAction triggeredAction in card.cardInfo.allTriggered) {
			if (triggeredAction != null && triggeredAction.actionType == ActionType.ACTION_TYPE_ABILITY && !string.IsNullOrEmpty(triggeredAction.actionSourceID)) {
				CardActionDataRow actionInfo = CardDatabaseManager.instance.TryGetActionFromDatabase(int.Parse(triggeredAction.actionSourceID));
				if (actionInfo != null && allPassivesAndActivedAbilities.All(x => x.Key != actionInfo)) {
					allPassivesAndActivedAbilities.Add(new KeyValuePair<CardActionDataRow, MatchAction>(actionInfo, null));
				}
			}
		}

		return allPassivesAndActivedAbilities;
	}

	/// <summary>
	/// Appends to the caller's lists instead of replacing them, and the counts report only what
	/// this call added. Every Value must be non-null, which CompileAllActions ensures.
	/// </summary>
	public static void ExtractAttacksAndAbilities(
		IEnumerable<KeyValuePair<CardActionDataRow, MatchAction>> allActions,
		List<KeyValuePair<CardActionDataRow, MatchAction>> abilities,
		out int numAbilities,
		List<KeyValuePair<CardActionDataRow, MatchAction>> attacks,
		out int numAttacks
	) {
		numAbilities = 0;
		numAttacks = 0;

		// This list stops us from accidentally including an action more than once
		var seenActionIDs = new List<string>();

		foreach (var action in allActions) {
			// Deduplication is by actionGuid, so the first action with a given guid wins and later
			// ones are skipped even if they map to a different row.
			if (!seenActionIDs.Contains(action.Value.actionGuid)) {
				// Any other action type is dropped without being recorded as seen.
				switch (action.Value.actionType) {
					case ActionType.ACTION_TYPE_ABILITY:
					case ActionType.ACTION_TYPE_BENCH_ABILITY:
					case ActionType.ACTION_TYPE_ENERGY_ATTACH:
					case ActionType.ACTION_TYPE_EVOLUTION:
						abilities.Add(action);
						numAbilities++;
						seenActionIDs.Add(action.Value.actionGuid);
						break;
					case ActionType.ACTION_TYPE_ATTACK:
						attacks.Add(action);
						numAttacks++;
						seenActionIDs.Add(action.Value.actionGuid);
						break;
				}
			}
		}
	}

	/// <summary>
	/// True only for an attack whose name contains "GX" on a card whose database row has the
	/// TAG_TEAM format flag.
	/// </summary>
	public static bool ShouldShowOverchargeGxAttackPlus(Card3D card, CardActionDataRow attack) {
		bool isGxAttack = IsGxAttack(attack);
		// The && short-circuits, so the card database is only queried for GX attacks.
		bool isTagTeamDaldedor = isGxAttack && IsTagTeamDaldedor(card.cardInfo);

		return isGxAttack && isTagTeamDaldedor;
	}

	public static bool IsOverchargeGxAttackPowered(Card3D card, CardActionDataRow attack) {
		return false;
	}

	private static bool IsGxAttack(CardActionDataRow actionInfo) {
		// Case-sensitive substring match, so "Gx" in a name does not count.
		return actionInfo.Name.Contains("GX");
	}

	private static bool IsTagTeamDaldedor(CardInfo cardInfo) {
		var dataRow = CardDatabaseManager.instance.TryGetCardFromDatabase(cardInfo.cardSourceID);

		// A missing card row is logged and treated as not tag team rather than thrown.
		if (dataRow == null) {
			Debug.LogError("Can't get card " + cardInfo.cardSourceID + " from database");
			return false;
		}

		return dataRow.CardFormat.HasFlag(CardDatabase.DataAccess.FormatFlags.TAG_TEAM);
	}
}

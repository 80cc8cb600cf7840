/*
 * Drives the end-turn button from several inputs: whether it is the local turn, a set of named
 * blocks, whether any actions remain, and focus from ToggleButton. Every input change calls
 * Refresh or RefreshButton to update the animators and the button's interactable state. A click
 * asks the match info whether the turn is ending. It then ends the turn at once, or first shows a
 * confirmation dialog whose text depends on which reminders the player has not dismissed.
 */
using MatchLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Audio.API;
using UnityEngine;
using UnityEngine.UI;
using static MessageDismissalPreferences;
using static NetworkMatchController;
using static RainierClientSDK.MatchUserOperations;

public class BIO_EndTurnButton : MonoBehaviour
{
	public enum EndTurnButtonState
	{
		ACTIVE,
		BLOCKED,
	}

	private static readonly int VisibleAnimKey = Animator.StringToHash("Visible");
	private readonly string confirmationHeaderLocID = "confirm_end_turn_header";
	private readonly string energyAttachConfirmationLocID = "attachable_energy_confirm_end_turn_body";
	private readonly string availableActionsConfirmationLocID = "usable_actions_confirm_end_turn_body";
	private readonly string combinedConfirmationLocID = "combined_confirm_end_turn_body";

	/// <summary>
	/// Distinct keys from different callers; the button counts as blocked while any key is present.
	/// </summary>
	private List<string> blockingKeys = new List<string>();

	public Transform EndButtonTransform
	{
		get { return button.transform; }
	}

	[SerializeField] private Animator visibilityAnim = null;
    [SerializeField] private Animator attractAnim = null;
	[SerializeField] private Button button = null;

	private bool isActivePlayer = false;
	private bool isBlocking { get { return blockingKeys.Count > 0; } }
	/// <summary>
	/// Set when no actions remain, which makes the button play its attract animation.
	/// </summary>
	private bool isForced = false;
	
	private bool isFocused = false;
	private bool autoendturn = false;

	public void OnMatchStateChanged(MatchManager.MatchState newState)
	{
		isActivePlayer = newState == MatchManager.MatchState.LocalTurn;
		Refresh();
	}

	public void Block(string key)
	{
		if (!blockingKeys.Contains(key))
		{
			// A key is stored once, so a single Unblock clears it no matter how many times it was
			// blocked.
			blockingKeys.Add(key);
		}
		Refresh();
	}

	public void Unblock(string key)
	{
		if (blockingKeys.Contains(key))
		{
			blockingKeys.Remove(key);
		}
		Refresh();
	}

	public void UnblockAll()
	{
		blockingKeys.Clear();
		Refresh();
	}

	public void UpdatePossibleActions(bool hasAnyMoreActions)
	{
		isForced = !hasAnyMoreActions;
		Refresh();
	}

	public void Refresh()
	{
		EndTurnButtonState endTurnButtonStatus = EndTurnButtonState.BLOCKED;

		// Nothing is updated before match info exists, and RefreshButton depends on it.
		if (NetworkMatchController.currentMatchInfo == null)
		{
			return;
		}
		bool isCurrentlyAbleToEndTurn = NetworkMatchController.currentMatchInfo.canEndTurn;

		// The ACTIVE result only feeds the auto-end check below; RefreshButton works out its own
		// conditions.
		if (isActivePlayer && !isBlocking && isCurrentlyAbleToEndTurn)
		{
		    endTurnButtonStatus = EndTurnButtonState.ACTIVE;
		}

		RefreshButton();

        if (autoendturn && endTurnButtonStatus != EndTurnButtonState.BLOCKED)
		{
			OnClick();
		}
	}

	private void RefreshButton()
	{
		// Expects currentMatchInfo to be set; ToggleButton calls this without the null check in
		// Refresh.
		var isMatchActive = NetworkMatchController.currentMatchInfo.matchState == RainierClientSDK.MatchInfo.MatchState.Active;
		// Attract shows when focused, or when the enabled button is the only thing left to do: no
		// actions remain, nothing blocks, it is the local turn and the match is Active.
		attractAnim.SetBool(VisibleAnimKey, isFocused || (button.enabled && isForced && !isBlocking && isActivePlayer && isMatchActive));
		visibilityAnim.SetBool(VisibleAnimKey, isActivePlayer);
		button.interactable = !isBlocking;
	}

	public void ForceHide()
	{
		visibilityAnim.SetBool(VisibleAnimKey, false);
	}

	public void OnClick()
	{
		// Only continues when UpdateEndTurn reports that the turn is ending; either way the button
		// is refreshed afterwards.
		var isEndingTurn = NetworkMatchController.currentMatchInfo.UpdateEndTurn();
		if (isEndingTurn)
		{
			var confirmationType = GetConfirmationType();
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.endTurn);
            if (confirmationType == ConfirmationType.None)
			{
				EndTurn();
			}
			else
			{
				ShowEndTurnConfirmation(confirmationType);
			}
		}
		Refresh();
	}

	/// <summary>
	/// Sends the end-turn request with an empty argument and marks the press on MatchManager.
	/// </summary>
	private static void EndTurn()
	{
		RainierClientSDK.MatchUserOperations.EndTurn("");
        MatchManager.instance.endTurnPressed = true;
	}

	public void ToggleButton(bool state, bool focus = false)
	{
		button.enabled = state;
		isFocused = focus;
		RefreshButton();
	}

	private ConfirmationType GetConfirmationType()
	{
		var localPlayer = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL);
		var active = localPlayer.GetSlot(PlayerPos.ACTIVE);
		var bench = localPlayer.GetSlot(PlayerPos.BENCH);

		// Dismissing the combined reminder turns off every end-turn confirmation, including the
		// separate ones.
		if (IsDismissed(confirm_EndTurn_CombinedAttackEnergy))
		{
			return ConfirmationType.None;
		}

		ConfirmationType confirmationType = ConfirmationType.None;
		if (!IsDismissed(confirm_EndTurn_CanAttack))
		{
			// Only attack actions count, on cards in the active slot or on the bench; cards with
			// no cardInfo are skipped.
			if (AnyUsableActions(active) || AnyUsableActions(bench))
			{
				confirmationType |= ConfirmationType.ActionsAvailable;
			}
		}
		
		// A non-HandController hand slot fails the test and adds no energy flag.
		var hand = localPlayer.GetSlot(PlayerPos.HAND) as HandController;
		if (!IsDismissed(confirm_EndTurn_CanPlaceEnergy)
			&& hand
			&& hand.HasPlayableEnergy())
		{
			confirmationType |= ConfirmationType.NoEnergyAttached;
		}

		return confirmationType;
	}

	private bool AnyUsableActions(PlayerCardOwner owner)
	{
		return owner.GetOwnedCards().Any(card => card?.cardInfo != null && card.cardInfo.activeUsableActions.Any(action => action.actionType == ActionType.AttackAction));
	}

	private void ShowEndTurnConfirmation(ConfirmationType confirmationType)
	{
		string bodyTextKey = null;
		string cancelationPreferenceKey = null;
		// The flags combine, e.g. attacks available (1) plus playable energy (2) give 3, which
		// picks the combined text; None never reaches here.
		switch (confirmationType)
		{
			case ConfirmationType.ActionsAvailable | ConfirmationType.NoEnergyAttached:
				bodyTextKey = combinedConfirmationLocID;
				// The dialog gets the preference key of the reminder it showed, so that reminder
				// is the one that can be dismissed.
				cancelationPreferenceKey = confirm_EndTurn_CombinedAttackEnergy;
				break;
			case ConfirmationType.ActionsAvailable:
				bodyTextKey = availableActionsConfirmationLocID;
				cancelationPreferenceKey = confirm_EndTurn_CanAttack;
				break;
			case ConfirmationType.NoEnergyAttached:
				bodyTextKey = energyAttachConfirmationLocID;
				cancelationPreferenceKey = confirm_EndTurn_CanPlaceEnergy;
				break;
		}
		MatchManager.instance.Confirm.ConfirmMatchAction(
			new UnityEngine.Events.UnityAction(ConfirmEndTurn),
			null,
			confirmationHeaderLocID,
			bodyTextKey,
			"Global_Yes",
			"Global_No",
			cancelationPreferenceKey
		);
	}

	private void ConfirmEndTurn()
	{
		// Checks CanEndTurn again when the player confirms instead of relying on the check made
		// before the dialog opened.
		if (CanEndTurn(""))
		{
			EndTurn();
		}
	}

	/// <summary>
	/// Bit flags so that both reasons can be held in one value.
	/// </summary>
	[Flags]
	private enum ConfirmationType
	{
		None = 0,
		ActionsAvailable = 1 << 0,
		NoEnergyAttached = 1 << 1,
	}
}

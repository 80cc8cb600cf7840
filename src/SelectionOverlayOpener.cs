/*
 * A singleton that routes each player selection request to the menu that handles it. Awake fills a
 * table from selection method to handler. RunSelectionRequest then stores the callbacks, closes
 * open menus, picks and opens a handler, and starts the match action timer. Reparent selections
 * skip the table and go to one of two dedicated menus. Other callers use its lookups by method or
 * menu type, and a message bar height chosen from card ownership.
 */
using MatchLogic;
using MatchSequenceData;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static MatchLogic.VariableSelectionSettings;

public class SelectionOverlayOpener : MonoSingleton<SelectionOverlayOpener>
{

	[Header("Shared Variables")]
	[SerializeField][Range(0f, 1f)] float playerSideMessageBarPos = .25f;
	[SerializeField][Range(0f, 1f)] float opponentSideMessageBarPos = .875f;
	[SerializeField][Range(0f, 1f)] float centerMessageBarPos = .5f;
	[SerializeField] CardSelectionOverlay overlay;
	[SerializeField] HandSelectionOverlay handOverlay;

	[SerializeField] BoardSelectionMenu boardSelectionMenu;
	[SerializeField] ReparentCardMenu reparentCardMenu;
	[SerializeField] AttachCardFromPileMenu attachFromPileMenu;
	[SerializeField] TextSelectionOverlay textSelectMenu;
	[SerializeField] ActionSelectionOverlay actionSelectMenu;
	[SerializeField] ReparentDamageMenu reparentDamageMenu;
	[SerializeField] PrizeCardSelectionMenu prizeCardMenu;
	[SerializeField] BoardAttachedCardSelectionMenu boardAttachedMenu;
	[SerializeField] AttachedCardSelectionMenu attachedCardSelectionMenu;
	[SerializeField] ActivePromotionDragMenu activePromotionDragMenu;



	private System.Action<PlayerSelection> onFinished;
	private System.Action<PlayerSelection> onContinueWithoutClosing = null;

	/// <summary>
	/// Several methods share one handler; GRID and SPOT, for example, both map to the card overlay.
	/// </summary>
	private Dictionary<VariableSelectionSettings.SelectionMethod, ISelectionRequestHandler> selectionRequestHandlers = new Dictionary<VariableSelectionSettings.SelectionMethod, ISelectionRequestHandler>();

	/// <summary>
	/// Reparent requests are chosen by whether they have source parents rather than by method, so
	/// their two handlers live outside the table.
	/// </summary>
	private ISelectionRequestHandler reparentCardSelectionRequestHandler;
	private ISelectionRequestHandler attachCardFromPileSelectionRequestHandler;

	protected override void Awake()
	{
		base.Awake();
		SetUpRequestHandlerMapping();
	}

	public void RunSelectionRequest(PlayerSelection selectionRequest, System.Action<PlayerSelection> onFinished, System.Action<PlayerSelection> onContinueWithoutClosing)
	{
		this.onFinished = onFinished;
		this.onContinueWithoutClosing = onContinueWithoutClosing;

		// A request kept open through flagged interrupts hands the navigator the menu that will
		// handle it, instead of closing every open menu.
		if (selectionRequest.KeepOpenThroughFlaggedInterrupts)
		{
			overlay.navigator.CloseUntilOnTriggeringMenu(GetBattleMenu(selectionRequest.variableSelection));
		}
		else
		{
			if (overlay.navigator.IsAnyMenuOpen())
			{
				overlay.navigator.CloseAll();
			}
		}

		ISelectionRequestHandler requestHandler;

		if (selectionRequest.variableSelection is ReparentSelection)
		{
			// A reparent with no source parents goes to the attach-from-pile menu; otherwise the
			// reparent menu handles it.
			if ((selectionRequest.variableSelection as ReparentSelection).fromParents.Count == 0)
			{
				requestHandler = attachCardFromPileSelectionRequestHandler;
			}
			else
			{
				requestHandler = reparentCardSelectionRequestHandler;
			}
		}
		else if (selectionRequestHandlers.ContainsKey(selectionRequest.variableSelection.selectionMethod))
		{
			requestHandler = selectionRequestHandlers[selectionRequest.variableSelection.selectionMethod];
		}
		else if (selectionRequest.variableSelection is EntitySelection)
		{
			requestHandler = selectionRequestHandlers[VariableSelectionSettings.SelectionMethod.GRID];
		}
		else
		{
			// With no handler, onFinished gets the request back at once, and neither a menu nor
			// the timer is started.
			onFinished?.Invoke(selectionRequest);
			return;
		}

		requestHandler.OpenWithSelectionRequest(selectionRequest, onFinished, onContinueWithoutClosing);
		// The action timer starts only after the handler has opened, with its OnTimeExpired and
		// the confirmation cleanup as callbacks.
		MonoSingleton<MatchManager>.instance.actionTimer.StartTimer(requestHandler.OnTimeExpired, CleanUpConfirmations);
	}

	private void CleanUpConfirmations()
	{
		// Only cancels when a confirmation is actually in progress.
		if (MonoSingleton<MatchManager>.instance.Confirm.IsInConfirmation)
		{
			MonoSingleton<MatchManager>.instance.Confirm.AutoCancelConfirmation();
		}
	}

	private void SetUpRequestHandlerMapping()
	{
		// Dictionary.Add throws on a repeated key, so each method appears once here.
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.GRID, overlay);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.SPOT, overlay);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.HAND, handOverlay);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.FIELD, boardSelectionMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.ATTACHED, attachedCardSelectionMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.BINARY, textSelectMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.ARBITRARY_SELECTION, textSelectMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.DAMAGE_REPARENT, reparentDamageMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.PRIZE_CARD_SELECTION, prizeCardMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.MULLIGAN_SELECTION, textSelectMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.PLAYER_ACTION_SELECTION, actionSelectMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.ATTACHED_BOARD, boardAttachedMenu);
		selectionRequestHandlers.Add(VariableSelectionSettings.SelectionMethod.ACTIVE_DROP, activePromotionDragMenu);

		reparentCardSelectionRequestHandler = reparentCardMenu;
		attachCardFromPileSelectionRequestHandler = attachFromPileMenu;
	}

	/// <summary>
	/// Mirrors the handler choice in RunSelectionRequest, so the navigator is given the menu that
	/// will handle the request.
	/// </summary>
	private BattleMenu GetBattleMenu(VariableSelection variableSelection)
	{
		if (variableSelection is ReparentSelection)
		{
			if ((variableSelection as ReparentSelection).fromParents.Count == 0)
			{
				return attachFromPileMenu;
			}
			else
			{
				return reparentCardMenu;
			}
		}
		else if (variableSelection is EntitySelection && !selectionRequestHandlers.ContainsKey(variableSelection.selectionMethod))
		{
			return GetBattleMenu(VariableSelectionSettings.SelectionMethod.GRID);
		}
		else
		{
			// A method that is not in the table reaches the indexer below, which throws
			// KeyNotFoundException.
			return GetBattleMenu(variableSelection.selectionMethod);
		}
	}

	public BattleMenu GetBattleMenu(VariableSelectionSettings.SelectionMethod overlayType)
	{
		// Null when the handler is not a BattleMenu; an unmapped method throws
		// KeyNotFoundException.
		if (selectionRequestHandlers[overlayType] is BattleMenu)
		{
			return selectionRequestHandlers[overlayType] as BattleMenu;
		}

		return null;
	}

	public T GetBattleMenu<T>() where T : BattleMenu, ISelectionRequestHandler
	{
		// Matches the exact runtime type, not subclasses, and searches only the table, so the two
		// reparent menus are never found here.
		foreach (ISelectionRequestHandler handler in selectionRequestHandlers.Values)
		{
			if (typeof(T) == handler.GetType())
			{
				return (T)handler;
			}
		}

		return null;
	}

	public EntitySelectionOverlay GetSelectionOverlay(VariableSelectionSettings.SelectionMethod overlayType = VariableSelectionSettings.SelectionMethod.SPOT)
	{
		// Defaults to SPOT, which maps to the card overlay; null when the handler is not an
		// EntitySelectionOverlay.
		if (selectionRequestHandlers[overlayType] is EntitySelectionOverlay)
		{
			return selectionRequestHandlers[overlayType] as EntitySelectionOverlay;
		}

		return null;
	}

	public float GetMessageBarYPos(IEnumerable<string> entityIDs)
	{
		bool cardsControlledByPlayer = false;
		bool cardsControlledByOpponent = false;
		// IDs owned by neither player are ignored, and an empty list leaves both flags false.
		foreach (string id in entityIDs)
		{
			PlayerID ownership = NetworkMatchController.GetPlayerIdFromEntity(id);
			if (ownership == PlayerID.ME)
			{
				cardsControlledByPlayer = true;
			}
			else if (ownership == PlayerID.OPPONENT)
			{
				cardsControlledByOpponent = true;
			}
		}
		// Cards on both sides center the bar. Only opponent cards put it at the player-side
		// position (0.25 by default); otherwise it goes to the opponent side (0.875).
		if (cardsControlledByOpponent && cardsControlledByPlayer)
			return centerMessageBarPos;
		else if (cardsControlledByOpponent)
			return playerSideMessageBarPos;
		else
			return opponentSideMessageBarPos;
	}
}

/*
 * Plays the client-side presentation of a card reveal, with behavior chosen by reveal type.
 * Mulligan reveals go to a shared static MulliganController. Reveals to a player or for poke open
 * the card reveal grid only when this client's side is a target, then wait until the menu closes
 * or a linger time runs out. Board and variable-effect reveals flip cards one at a time with a
 * shrinking delay, and multi-prize reveals queue flip animations on each card's prize area with a
 * fixed stagger. Before the operation runs, the constructor starts the selection animation on an
 * already open prize menu when a prize reveal calls for it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using LANNOLIX.Coroutines;
using UnityEngine;
using ActionModificationData = MatchLogic.ActionModificationData;
using BoardPos = MatchLogic.BoardPos;
using RevealCardsModification = MatchLogic.RevealCardsModification;
using RevealCardsModData = MatchLogic.RevealCardsModification.RevealCardsModData;
using RevealType = MatchLogic.RevealCards.RevealType;

/// <summary>
/// A MatchOperation for RevealCards Mods that are not MulliganReveals.
/// </summary>
public class RevealOperation : MatchOperation
{
	/// <summary>
	/// Reads PlayerPrefs on every access; a missing key defaults to 1, so auto-dismiss is on until
	/// a 0 is stored.
	/// </summary>
	public static bool ShouldAutoDismissGridReveal_PPref {
		get { return PlayerPrefs.GetInt(autoDismissRevealGridPrefsKey, 1) == 1; }
	}
	/// <summary>
	/// Static and created lazily by the first mulligan reveal, so mulligans from separate
	/// operations are added to one controller.
	/// </summary>
	public static MulliganController mulligan = null;
	private static readonly string autoDismissRevealGridPrefsKey = "auto_dismiss_reveal";
	
	private RevealCardsModification mod;
	/// <summary>
	/// Set when the grid menu is set up and cleared by the menu's close callback; OpenGridReveal
	/// polls it to end its linger loop early.
	/// </summary>
	private bool IsRevealWindowOpen;

	//======================================================================
	//  API
	//======================================================================

	public RevealOperation(MatchLogic.MatchOperationResult operation, RevealCardsModification mod) : base(operation, mod)
	{
		this.mod = mod;
		
		PrizeCardSelectionMenu prizeMenu;
		// Runs in the constructor rather than in RunOperation, so an open prize menu starts
		// animating the chosen cards as soon as the operation is built.
		if(DoesRevealRequirePrizeMenuFlip(mod, out prizeMenu))
		{
			RevealCardsModification.RevealCardsModData revealData = (RevealCardsModification.RevealCardsModData) mod.actionModificationData;
			// Each delta's card address becomes an (entityID, pos, index) tuple for the menu.
			prizeMenu.AnimateSelection(revealData.revealedCardsDelta.Select(delta => (delta.cardAddress.entityID, delta.cardAddress.pos, delta.cardAddress.index)), false, null);
		}
	}

	//======================================================================
	//  Required Overrides
	//======================================================================

	protected override IEnumerator RunOperation()
	{
		switch (mod.revealType)
		{
			case RevealType.MulliganReveal:
				RevealCardsModification.RevealCardsModData data = (RevealCardsModification.RevealCardsModData) mod.actionModificationData;
				// Mulligan reveals complete immediately; this branch yields nothing before the
				// final frame.
				AddMulliganReveal(data.revealedCardsDelta);
				operationCompletedNormally = true;
				break;
			
			case RevealType.RevealToPlayer:
			case RevealType.RevealForPoke:
				//matching reveals are client added, and visibility is handled by the card reveal grid window (rather than gameObject activation)
				bool isApplicableReveal = true;
				// When the data is not plain RevealCardsModData, the reveal is treated as
				// applicable and no cards are moved.
				if (mod.actionModificationData is RevealCardsModification.RevealCardsModData revealData) {
					// True only when this client's side is a reveal target. For example,
					// revealToP1 true and revealToP2 false on player 2's client gives false, so
					// the grid is skipped.
					isApplicableReveal = (revealData.revealToP1 && NetworkMatchController.isPlayer1) || (revealData.revealToP2 && !NetworkMatchController.isPlayer1);
					// Runs even when the reveal is not for this client, so cards still waiting on
					// the server move to their player's focus.
					MoveAnyRevealedCardsInWfsoToFocus(revealData);
				}
				
				if (isApplicableReveal) {
					// Runs the grid on a separate coroutine host and waits for it; OpenGridReveal
					// sets operationCompletedNormally itself when it ends.
					yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(OpenGridReveal(mod));
				} else {
					operationCompletedNormally = true;
				}
				break;
			
			case RevealType.RevealBoardCard:
			case RevealType.VariableEffectReveal:
				RevealCardsModification.RevealCardsModData revealDataBoard = (RevealCardsModification.RevealCardsModData)mod.actionModificationData;
				float initialDelay = MonoSingleton<MatchManager>.instance.paths.faceDownRevealInitDelay;
				float subtractAmt = MonoSingleton<MatchManager>.instance.paths.faceDownRevealDelayOffset;

				float delay = initialDelay;

				foreach (RevealCardsModification.RevealCardDelta delta in revealDataBoard.revealedCardsDelta)
				{
					// The card is revealed before the wait, so the first card flips at once and
					// each delay separates it from the next.
					BoardSetupReveal(delta.cardAddress.entityID, delta.cardAddress.pos, delta.cardAddress.index);
					yield return new WaitForSeconds(delay);
					// Each wait shrinks by the offset but never drops below zero. With an initial
					// delay of 0.5 and an offset of 0.2, the waits are 0.5, 0.3, 0.1, then 0 for
					// every later card.
					delay = Mathf.Max(0, delay - subtractAmt);
				}

				operationCompletedNormally = true;
				break;
			
			case RevealType.MultiRevealPrize:
				RevealCardsModification.RevealCardsModData revealPrizeData = (RevealCardsModification.RevealCardsModData) mod.actionModificationData;
				// One WaitForSeconds instance is reused for every card, so all prize flips are
				// spaced by the same interval.
				WaitForSeconds stagger = new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.MultiRevealPrizeFlipDelay);

				// Reverse the list, we are processing from the last card to the first to preserve the original ordering
				revealPrizeData.revealedCardsDelta.Reverse();

				// The list was reversed in place just above, so the last delta is queued first.
				foreach (RevealCardsModification.RevealCardDelta delta in revealPrizeData.revealedCardsDelta)
				{
					Card3D prizeCard = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID, delta.cardAddress.pos,
						delta.cardAddress.index);

					// The prize area comes from the card's playerID rather than from the delta's
					// board position.
					MonoSingleton<MatchManager>.instance.board.GetPlayer(prizeCard.playerID).prize
						.QueuePrizeRevealFlipAnim(prizeCard);

					yield return stagger;
				}

				operationCompletedNormally = true;
				break;

			default:
				string errorMessage = $"Unsupported reveal type {mod.revealType}";
				// An unsupported type records the problem and leaves the operation unmarked as
				// completed normally.
				notedProblems.AppendLine(errorMessage);
				break;
		}

		yield return null;//to guard against hanging coroutines
	}
	
	//======================================================================
	//  Utility
	//======================================================================

	private bool DoesRevealRequirePrizeMenuFlip(RevealCardsModification revealMod, out PrizeCardSelectionMenu prizeMenu)
	{
		// Cleared up front so that every false return leaves the out parameter null.
		prizeMenu = null;
		
		if (revealMod.actionModificationData is RevealCardsModification.RevealCardsModData revealData) {
			if (revealMod.revealType == RevealType.MultiRevealPrize
			    || revealMod.revealType == RevealType.RevealToPlayer) {
				if (revealData.revealedCardsDelta.Count > 0) {
					// Any prize delta triggers the check, but only the first delta's position
					// decides which prize menu is examined.
					if (revealData.revealedCardsDelta.Any(x => x.cardAddress.pos == BoardPos.P1Prize || x.cardAddress.pos == BoardPos.P2Prize)) {
							return IsPrizeMenuOpen(revealData.revealedCardsDelta[0].cardAddress.pos, out prizeMenu);
					}
				}
			}
		}
		
		return false;
	}

	private bool IsPrizeMenuOpen(BoardPos firstDeltaCurPos, out PrizeCardSelectionMenu prizeMenu)
	{
		// The owner of the position must be a PrizeController for a menu to come back; any other
		// owner yields null and false.
		if (MatchUtils.IsPrize(firstDeltaCurPos))
		{
			if (MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(firstDeltaCurPos) is PrizeController prizeController)
			{
				// The menu is handed back even when it is closed; the constructor acts only on a
				// true result.
				prizeMenu = prizeController.prizeDisplayMenu;
				return prizeController.prizeDisplayMenu.IsOpen;
			}
		}

		prizeMenu = null;
		return false;
	}
	
	private static void MoveAnyRevealedCardsInWfsoToFocus(RevealCardsModification.RevealCardsModData revealData)
	{
		foreach (RevealCardsModification.RevealCardDelta delta in revealData.revealedCardsDelta) {
			// Unregistered entities are skipped, so GetCard is called only for cards the match
			// already knows.
			bool isCardInMatch = MonoSingleton<MatchManager>.instance.IsCardRegistered(delta.cardAddress.entityID);
			if (isCardInMatch) {
				Card3D revealedCard = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID, delta.cardAddress.pos, delta.cardAddress.index);
				// Only cards still held by a WaitingForServerOwner are moved; cards placed
				// anywhere else keep their position.
				if (revealedCard.owner is WaitingForServerOwner) {
					revealedCard.positioner.SetMover(MonoSingleton<MatchManager>.instance.board.GetCardFocus(revealedCard.playerID));
				}
			}
		}
	}

	private void BoardSetupReveal(string entityId, BoardPos pos, int index)
	{
		//if the card is on the bench, we need to use no model swap to make sure that the reveal renders properly on red and blue cards
		bool hasPart = GameManager.IsLandscapeAspectRatio() || pos != BoardPos.P1Bench && pos != BoardPos.P2Bench;
		
		// hasPart is true in landscape or for any non-bench position, so a bench card in a
		// non-landscape layout is the only case fetched without it.
		Card3D card = MonoSingleton<MatchManager>.instance.GetCard(entityId, pos, index, hasPart, true);
		// A missing card is skipped without error, and the caller still waits the delay for that
		// delta.
		if (card != null)
		{
			card.Reveal(true);
		}
	}
	
	private void AddMulliganReveal(List<RevealCardsModification.RevealCardDelta> deltas)
	{
		if (mulligan == null)
		{
			mulligan = new MulliganController();
		}

		List<string> mulliganEntities = new List<string>();
		foreach (RevealCardsModification.RevealCardDelta delta in deltas)
		{
			mulliganEntities.Add(delta.cardAddress.entityID);
		}

		// The player comes from the first delta's position alone, so this expects at least one
		// delta and treats all of them as belonging to one side.
		PlayerID playerID = Board.GetPlayerI(deltas[0].cardAddress.pos);
		
		mulligan.AddMulligan(playerID, mulliganEntities);
	}

	private IEnumerator OpenGridReveal(RevealCardsModification revealMod)
	{
		CardRevealGridMenu revealMenu = MonoSingleton<MatchManager>.instance.CardRevealMenu;

		// We might have to wait until a previously queued card reveal is fully closed.
		if (!revealMenu.TargetContainer.IsClosed && !revealMenu.TargetContainer.IsClosing) {
			revealMenu.TargetContainer.Close();
		}

		while (!revealMenu.TargetContainer.IsClosed) {
			yield return null;
		}
		
		// Set before Setup, so a close callback that fires during setup or the VFX is not
		// overwritten afterwards.
		IsRevealWindowOpen = true;
		
		revealMenu.Setup(revealMod, MarkWindowAsClosed);
		yield return revealMenu.PlayRevealVFX(revealMod.actionModificationData);

		//linger while the menu is still open
		for (float t = 0; t < MonoSingleton<MatchManager>.instance.paths.revealOp_menuLingerDuration && IsRevealWindowOpen; t += Time.smoothDeltaTime)
		{
			yield return null;
		}

		// The linger loop above ends after revealOp_menuLingerDuration seconds of smoothed frame
		// time, or as soon as the close callback fires. The menu is then closed only when
		// auto-dismiss is on; otherwise the grid stays open while the operation still completes.
		if (ShouldAutoDismissGridReveal_PPref)
		{
			revealMenu.CloseContainerToDismissMenu();
		}
		
		operationCompletedNormally = true;
	}

	/// <summary>
	/// Passed to revealMenu.Setup as the close callback.
	/// </summary>
	private void MarkWindowAsClosed()
	{
		IsRevealWindowOpen = false;
	}

	/// <summary>
	/// Adds the reveal type and data type names to the timeout event, then counts that depend on
	/// the data's concrete type.
	/// </summary>
	protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
	{
		base.AppendOperationSpecificTimeoutData(evt);
		evt.Add("RevealType", mod.revealType.ToString());
		evt.Add("DataType", mod.actionModificationData.GetType().Name);

		ActionModificationData modData = mod.actionModificationData;

		if (modData != null)
		{
			switch (modData)
			{
				// The first matching pattern wins; data of any other type adds nothing beyond the
				// two names above.
				case RevealCardsModification.MatchingRevealCardsModData modData_matchingReveal:
					evt.Add("GroupCount", modData_matchingReveal.revealGroups.Count);
					break;
				case RevealCardsModification.RevealCardsModData modData_revealCards:
					evt.Add("RevealTo", $"p1:{modData_revealCards.revealToP1} | p2:{modData_revealCards.revealToP2}");
					evt.Add("RevealCount", modData_revealCards.revealedCardsDelta.Count);
					break;
				default:
					break;
			}
		}
	}
}

/*
 * Drives the horizontal "tiny board" flow for picking cards attached to board cards.
 * EnterSelectionModeForParentCard lifts a chosen parent off the board, fills a carousel with its
 * attached cards (only the valid ones can be picked) and animates the board back in depth.
 * ReturnSelectedParentToTinyBoard undoes each of those steps. Cards move by changing ownership
 * between the carousel, a destination area and their source. selectedParent is the shared state:
 * when it is non-null, a parent is in selection mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK.MatchManagement.Boards.Tiles;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BoardAttachedSelectionCustomView_H : PlayerSelectionOverlayCustomView, IBoardAttachedSelectionActionAdapter, ICardSelectionBridge, ISortedSourceCardProvider
{
	/// <summary>
	/// Reports whether this view positions the activated card; the value is set through
	/// SetMovesActivatedCard and starts out true.
	/// </summary>
	public override bool ControlsActivatedCardPositioner => movesActivatedCard;

	[Header("Internal References")]
	[SerializeField]
	private CardMover parentMover;

	[SerializeField]
	private CardSelectionCarouselSource childCardCarousel;

	[SerializeField]
	private EntitySelectionOverlay selectionMenu;

	[SerializeField]
	private Transform tinyBoardParent;

	[SerializeField]
	private GameObject selectionSourceGroup;

	[SerializeField]
	private CardSelectionDestination selectionDestination;

	[SerializeField]
	private AnimatedSetActive menuActiveSetter;

	[SerializeField]
	private AnimationCurve shiftBoardCurve;

	[SerializeField]
	private AnimationCurve returnBoardCurve;

	[SerializeField]
	private LocText selectionBanner;

	[Header("External References")]
	[SerializeField]
	private BaseCardDrag dragController;

	/// <summary>
	/// Non-null only between EnterSelectionModeForParentCard and ReturnSelectedParentToTinyBoard.
	/// </summary>
	private Card3D selectedParent;

	private BoardAttachedCardSelectionMenu selectionOverlay;

	/// <summary>
	/// Holds the running board-depth animation so that a new one can stop it first; each animation
	/// clears it when it finishes.
	/// </summary>
	private Coroutine boardAnim;

	private bool movesActivatedCard = true;

	public void SetMovesActivatedCard(bool tinyBoardControlsActivatedCard)
	{
		movesActivatedCard = tinyBoardControlsActivatedCard;
	}

	public override void OnOpen(BattleMenu PreviousMenu)
	{
	}

	/// <summary>
	/// Clears the destination area when the menu closes; the carousel is cleared in CleanUp
	/// instead.
	/// </summary>
	public override void OnClose(BattleMenu NextMenu)
	{
		selectionDestination.Cleanup();
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
		// Only board inspection hides this menu, and OnReturn from it shows the menu again; other
		// transitions leave it visible.
		if (NextMenu is BoardInspectionMenu)
		{
			menuActiveSetter.Hide();
		}
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		if (PreviousMenu is BoardInspectionMenu)
		{
			menuActiveSetter.Show();
		}
	}

	public void HandleTimeExpired()
	{
		childCardCarousel.RecallDrag();
	}

	public Card3D GetSelectedParentCard()
	{
		return selectedParent;
	}

	public void SetSelectionRegionHighlight(bool isOn)
	{
		if (isOn)
		{
			childCardCarousel.EnableHoverHighlight();
		}
		else
		{
			childCardCarousel.DisableHoverHighlight();
		}
	}

	public void ReturnSelectedParentToTinyBoard()
	{
		if (boardAnim != null)
		{
			StopCoroutine(boardAnim);
		}
		// The board eases back to z 0 over 0.25 seconds, after any shift still running has been
		// stopped so the two don't both write the position.
		boardAnim = StartCoroutine(ReturnBoardAnim(0.25f));
		// Every card still in the carousel slots is handed back to the parent without a drop,
		// before the parent itself returns to its owner.
		foreach (Card3D cardsInSlot in childCardCarousel.GetCardsInSlots())
		{
			cardsInSlot.SetOwnership(selectedParent, gainedFromDrop: false);
		}
		selectedParent.ReturnToOwner();
		selectedParent.view.SetHighlight(HighlightView.HighlightState.SELECTABLE);
		// Clearing the parent ends selection mode, so IsACardInSelectionMode turns false.
		selectedParent = null;
		selectionSourceGroup.SetActive(value: false);
	}

	public void ReturnCardToSelectedParent(Card3D card)
	{
		// A card dropped back is owned by the carousel again, and the hover highlight that marked
		// it as a target is switched off.
		card.SetOwnership(childCardCarousel, gainedFromDrop: true);
		childCardCarousel.DisableHoverHighlight();
	}

	public bool IsACardInSelectionMode()
	{
		return selectedParent != null;
	}

	public bool CanCardBeSentToDestination(Card3D card)
	{
		return selectionDestination.CanGainCard(card);
	}

	public void EnterSelectionModeForParentCard(Card3D parentCard, IEnumerable<CardAddress> validAddresses, EntitySelection entitySelection)
	{
		IEnumerable<Card3D> ownedCards = parentCard.GetOwnedCards();
		// Each card owned by the parent becomes an address made of its entity ID and its board
		// position on the parent.
		List<CardAddress> allAttachedCards = ownedCards.Select((Card3D x) => new CardAddress
		{
			entityID = x.entityID,
			pos = x.CurrentOwnerBoardPos
		}).ToList();
		// Only valid addresses whose entity is attached to this parent remain; for example, valid
		// {A, B, C} against attached {B, C, D} leaves {B, C} pickable, while D still shows in the
		// carousel but can't be picked.
		IEnumerable<CardAddress> maskedAddresses = validAddresses.Where((CardAddress x) => allAttachedCards.Any((CardAddress y) => y.entityID == x.entityID));
		selectionSourceGroup.SetActive(value: true);
		selectedParent = parentCard;
		// The parent's positioner is handed to parentMover, which moves the lifted parent card.
		parentCard.positioner.SetMover(parentMover);
		parentCard.view.ClearHighlights();
		childCardCarousel.Setup(selectionMenu, dragController, maskedAddresses, entitySelection, allAttachedCards, this);
		// A return animation still running is stopped so that the shift starts from the current
		// depth.
		if (boardAnim != null)
		{
			StopCoroutine(boardAnim);
		}
		boardAnim = StartCoroutine(ShiftBoardAnim());
	}

	public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
	{
		selectionOverlay = (BoardAttachedCardSelectionMenu)overlay;
		// Registers this view as the overlay's selection bridge, so the overlay routes card moves
		// through the methods here.
		selectionOverlay.AssignSelectionBridge(this);
		if (string.IsNullOrEmpty(selection.variableSelection.variableSelectionSettings.plLocID))
		{
			selectionBanner.SetTextByID("match_pick_card_tiny_board_select_attached_cards");
		}
		else
		{
			string textDirect = dynamicStringProvider.UpdateSelectionLocStrings(selection.variableSelection.variableSelectionSettings.plLocID, selection.variableSelection.locParams);
			selectionBanner.SetTextDirect(textDirect);
		}
		// The destination takes cards dragged upward from the carousel.
		selectionDestination.Setup(selectionOverlay, dragController, this, (EntitySelection)selection.variableSelection, BaseCardDrag.AllowedDragDirection.UP);
	}

	/// <summary>
	/// Stops both board animations and puts the board back at depth 0 directly, since a stopped
	/// coroutine never reaches its final step.
	/// </summary>
	public override void CleanUp()
	{
		childCardCarousel.Cleanup();
		StopAllCoroutines();
		selectionSourceGroup.SetActive(value: false);
		Vector3 anchoredPosition3D = ((RectTransform)tinyBoardParent).anchoredPosition3D;
		anchoredPosition3D.z = 0f;
		((RectTransform)tinyBoardParent).anchoredPosition3D = anchoredPosition3D;
	}

	public override void ShowSubmissionError(string errorTitleLocID, string errorBodyLocID, string errorButtonTextLocID, Button.ButtonClickedEvent errorAction)
	{
		// The error appears in the shared generic popup with a single closing button that runs
		// errorAction; clicking outside it closes it, as set by BlockerState.CLOSE.
		ModalPopupSetupData setupData = new ModalPopupSetupData(errorTitleLocID, null, new List<BottomButtonSetup> { new BottomButtonSetup(show: true, errorButtonTextLocID, close: true, errorAction) }, new AuxiliaryButtonSetup(show: false), ModalElementContainer.BlockerState.CLOSE, CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);
		// The body text is passed as a localization ID, not raw text.
		SimpleMessageModalOption.SimpleMessageSetupData errorBody = new SimpleMessageModalOption.SimpleMessageSetupData(errorBodyLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);
		ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(setupData, new List<ModalDrawerOption.ModalOptionSetupData> { errorBody });
	}

	public override void OnTimerExpired()
	{
	}

	public void ReturnCardToSelectionSource(Card3D card)
	{
		selectionOverlay.ReturnSelectionToOwner(card);
	}

	public void SendCardToSelectionDestination(Card3D card)
	{
		card.SetOwnership(selectionDestination, gainedFromDrop: true);
	}

	public void RefreshSourceValidity()
	{
	}

	/// <summary>
	/// Moves the board along z from its current depth to 250 over 0.25 seconds, shaped by
	/// shiftBoardCurve; with a linear curve, halfway through (t 0.125) the depth is 125.
	/// </summary>
	private IEnumerator ShiftBoardAnim()
	{
		RectTransform miniBoard = tinyBoardParent as RectTransform;
		float initialZ = miniBoard.anchoredPosition3D.z;
		float targetZ = 250f;
		// Time.smoothDeltaTime evens out frame-time spikes, and the loop yields once per frame.
		for (float t = 0f; t < 0.25f; t += Time.smoothDeltaTime)
		{
			miniBoard.anchoredPosition3D = new Vector3(miniBoard.anchoredPosition3D.x, miniBoard.anchoredPosition3D.y, Mathf.Lerp(initialZ, targetZ, shiftBoardCurve.Evaluate(t / 0.25f)));
			yield return null;
		}
		// The loop stops on time rather than on position, so the depth is set exactly to the
		// target after it.
		miniBoard.anchoredPosition3D = new Vector3(miniBoard.anchoredPosition3D.x, miniBoard.anchoredPosition3D.y, targetZ);
		boardAnim = null;
	}

	/// <summary>
	/// Same depth animation as the shift, but heading to z 0 over the given duration.
	/// </summary>
	private IEnumerator ReturnBoardAnim(float duration)
	{
		RectTransform miniBoard = tinyBoardParent as RectTransform;
		float initialZ = miniBoard.anchoredPosition3D.z;
		float targetZ = 0f;
		for (float t = 0f; t < duration; t += Time.smoothDeltaTime)
		{
			miniBoard.anchoredPosition3D = new Vector3(miniBoard.anchoredPosition3D.x, miniBoard.anchoredPosition3D.y, Mathf.Lerp(initialZ, targetZ, shiftBoardCurve.Evaluate(t / duration)));
			yield return null;
		}
		miniBoard.anchoredPosition3D = new Vector3(miniBoard.anchoredPosition3D.x, miniBoard.anchoredPosition3D.y, targetZ);
		boardAnim = null;
	}

	public string GetFirstCardAmongValidOptions(List<EntityOption> options)
	{
		return childCardCarousel.GetFirstCardAmongValidOptions(options);
	}
}

/*
 * Vertical version of the attached-card flow. It replaces the tiny board's carousel with a
 * temporary hand inside a drawer. SetupModalDrawer builds the drawer and makes its hand-selection
 * option the menu's selection bridge, so card moves go through that option. Entering selection
 * mode loads a parent's valid cards into the temporary hand, and returning the parent gives them
 * back. Both hide or show the drawer's selection message to match.
 */
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK.MatchManagement.Boards.Tiles;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BoardAttachedSelectionCustomView_V : EntitySelectionOverlayCustomView_V, IBoardAttachedSelectionActionAdapter
{
	/// <summary>
	/// Reports whether this view positions the activated card; the value is set through
	/// SetMovesActivatedCard and starts out true.
	/// </summary>
	public override bool ControlsActivatedCardPositioner => movesActivatedCard;

	[SerializeField]
	public ReparentHandController tempHand;

	/// <summary>
	/// Set while the drawer is set up; the methods that use it assume SetupModalDrawer has already
	/// run and found a hand option.
	/// </summary>
	private HandSelectionModalOption handSelectionOption;

	private bool movesActivatedCard = true;

	public override string GetFirstCardAmongValidOptions(List<EntityOption> options)
	{
		return tempHand.GetFirstCardAmongValidOptions(options);
	}

	public void SetMovesActivatedCard(bool tinyBoardControlsActivatedCard)
	{
		movesActivatedCard = tinyBoardControlsActivatedCard;
	}

	/// <summary>
	/// Order matters: the drawer must be built before its hand option can be found and bridged, and
	/// only then can the header and message visibility use that option.
	/// </summary>
	protected override void SetupModalDrawer(PlayerSelection selection, ModalDrawerBuilder drawerBuilder)
	{
		EntitySelection entitySelection = (EntitySelection)selection.variableSelection;
		BoardAttachedCardSelectionMenu bacsMenu = (BoardAttachedCardSelectionMenu)overlay;
		SetupDrawer(drawerBuilder, GetBoardInspectionAuxSetup(bacsMenu), bacsMenu, entitySelection, tempHand);
		AttachedSpawnedSelectionBridgeToMenu(drawerBuilder, bacsMenu);
		PrepareDrawerHeader(bacsMenu, entitySelection);
		handSelectionOption.SetSelectionMessageVisibility(isVisible: true);
	}

	/// <summary>
	/// The drawer's hand-selection option, not this view, becomes the menu's selection bridge, and
	/// its hover highlight starts off.
	/// </summary>
	private void AttachedSpawnedSelectionBridgeToMenu(ModalDrawerBuilder drawerBuilder, BoardAttachedCardSelectionMenu bacsMenu)
	{
		ICardSelectionBridge cardSelectionBridge = null;
		foreach (ModalDrawerOption currentOption in drawerBuilder.Drawer.CurrentOptions)
		{
			// If more than one hand option is present, the last one wins both fields.
			if (currentOption is HandSelectionModalOption handSelectionModalOption)
			{
				cardSelectionBridge = handSelectionModalOption;
				handSelectionOption = handSelectionModalOption;
			}
		}
		if (cardSelectionBridge == null)
		{
			// With no hand option, the menu gets no bridge and the highlight is left as it is.
			return;
		}
		bacsMenu.AssignSelectionBridge(cardSelectionBridge);
		SetSelectionRegionHighlight(isOn: false);
	}

	public void SetSelectionRegionHighlight(bool isOn)
	{
		handSelectionOption.SetHandRegionHoverHighlightVisibility(isOn);
	}

	private void PrepareDrawerHeader(BoardAttachedCardSelectionMenu bacsMenu, EntitySelection entitySelection)
	{
		Button.ButtonClickedEvent buttonClickedEvent = new Button.ButtonClickedEvent();
		buttonClickedEvent.AddListener(bacsMenu.SubmitClicked);
		if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
		{
			// With no custom text, the fixed tiny-board key is used, with no format arguments.
			messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(entitySelection.AllOptionIDs), "match_pick_card_tiny_board_select_attached_cards", null, buttonClickedEvent);
		}
		else
		{
			string message = dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams);
			messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(entitySelection.AllOptionIDs), message, buttonClickedEvent);
		}
		// Called after the bar is built so the confirm button matches the cards currently chosen.
		bacsMenu.SetConfirmButtonInteractability();
	}

	private static void SetupDrawer(ModalDrawerBuilder drawerBuilder, AuxiliaryButtonSetup auxButtonSetup, BoardAttachedCardSelectionMenu bacsMenu, EntitySelection entitySelection, HandController tempHand)
	{
		// CLICKTHROUGH lets input reach the board behind the drawer, so parent cards stay
		// clickable while it is open.
		ModalDrawerSetupData setupData = new ModalDrawerSetupData("pick_tiny_board", null, new BottomButtonSetup(show: false, "global_close", close: true, null), auxButtonSetup, ModalElementContainer.BlockerState.CLICKTHROUGH, UIDrawer.ModalDrawerHeaderType.LARGE_LIT);
		drawerBuilder.SetupModalDrawer(setupData, new List<ModalDrawerOption.ModalOptionSetupData>
		{
			new SimpleImageModalOption.SimpleImageSetupData(),
			new HandSelectionModalOption.HandSelectionOptionSetupData(bacsMenu, entitySelection, bacsMenu.DragController, tempHand, bacsMenu.CanReturnSelectedCardToHand, BaseCardDrag.AllowedDragDirection.UP_OR_DOWN)
		});
	}

	public override void OnTimerExpired()
	{
		if (customSelectionBuilder.Drawer.FirstDrawerOption is BaseSelectionModalOption baseSelectionModalOption)
		{
			baseSelectionModalOption.RecallDrag();
		}
	}

	public void HandleTimeExpired()
	{
		// Pulls back any cards being dragged out of the temporary hand when time runs out.
		tempHand.RecallDraggedCards();
	}

	public Card3D GetSelectedParentCard()
	{
		return tempHand.ParentCard;
	}

	public void EnterSelectionModeForParentCard(Card3D parentCard, IEnumerable<CardAddress> validAddresses, EntitySelection entitySelection)
	{
		// Only the entity IDs of the valid addresses are passed on, as the hand's filter.
		IEnumerable<string> validOptions = validAddresses.Select((CardAddress x) => x.entityID);
		tempHand.SetParentCard(parentCard, validOptions);
		// The selection message is hidden while a parent's cards fill the hand, and shown again
		// when the parent returns.
		handSelectionOption.SetSelectionMessageVisibility(isVisible: false);
		parentCard.view.ClearHighlights();
	}

	public void ReturnSelectedParentToTinyBoard()
	{
		// The parent is read before its cards go back, in case returning them clears the hand's
		// parent reference.
		Card3D parentCard = tempHand.ParentCard;
		tempHand.ReturnHeldCards(returnedCardsMustWaitForServer: true);
		parentCard.ReturnToOwner();
		parentCard.view.SetHighlight(HighlightView.HighlightState.SELECTABLE);
		handSelectionOption.SetSelectionMessageVisibility(isVisible: true);
	}

	public void ReturnCardToSelectedParent(Card3D card)
	{
		SetSelectionRegionHighlight(isOn: false);
		// The card goes back to the temporary hand without counting as a drop, and the hover
		// highlight was already turned off.
		card.SetOwnership(tempHand, gainedFromDrop: false);
	}

	public bool IsACardInSelectionMode()
	{
		// Selection mode is judged by whether the temporary hand holds cards, so a parent whose
		// cards have all been moved out no longer counts.
		return tempHand.IsHoldingCards;
	}
}

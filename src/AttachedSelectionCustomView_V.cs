/*
 * Vertical view for picking cards attached to a parent card. SetupModalDrawer finds the parent,
 * loads its valid cards into the menu's temporary hand, builds a drawer holding an image and a
 * hand-selection option, and sets a message bar whose confirm button submits the selection. The
 * parent and valid options are kept in fields so that OnReturn from board inspection can reload
 * the hand after OnLeave emptied it, and OnClose gives the cards back for good.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK.MatchManagement.Boards.Tiles;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AttachedSelectionCustomView_V : EntitySelectionOverlayCustomView_V
{
	[SerializeField]
	private CanvasGroup ModalDrawerCanvas;

	[SerializeField]
	private PositionCardInRect initiatingCard;

	private AttachedCardSelectionMenu parentMenu;

	private Card3D savedParent;

	private IEnumerable<string> validOptions;

	protected override void SetupModalDrawer(PlayerSelection selection, ModalDrawerBuilder drawerBuilder)
	{
		// A direct cast: this view works only with an AttachedCardSelectionMenu, and any other
		// overlay throws here.
		parentMenu = (AttachedCardSelectionMenu)overlay;
		EntitySelection entitySelection = (EntitySelection)selection.variableSelection;
		// The first group with any option supplies the parent card; later groups are assumed to
		// share it.
		foreach (SelectionGroup selectionGroup in entitySelection.selectionGroups)
		{
			if (selectionGroup.validOptions.Count > 0)
			{
				savedParent = MonoSingleton<MatchManager>.instance.GetCard(selectionGroup.validOptions[0].parentEntityID);
				break;
			}
		}
		validOptions = EntitySelectionOverlay.CompileValidOptions(entitySelection.selectionGroups);
		// The temporary hand is filled before the drawer is built, so the hand option below is set
		// up with cards already held.
		parentMenu.TempHand.SetParentCard(savedParent, validOptions);
		ModalDrawerSetupData setupData = new ModalDrawerSetupData("", new BottomButtonSetup(show: false, "global_close", close: true, null), GetBoardInspectionAuxSetup(overlay), ModalElementContainer.BlockerState.BLOCK, UIDrawer.ModalDrawerHeaderType.DEFAULT);
		drawerBuilder.SetupModalDrawer(setupData, new List<ModalDrawerOption.ModalOptionSetupData>
		{
			new SimpleImageModalOption.SimpleImageSetupData(),
			new HandSelectionModalOption.HandSelectionOptionSetupData(parentMenu, entitySelection, parentMenu.DragController, parentMenu.TempHand, null, BaseCardDrag.AllowedDragDirection.DOWN)
		});
		Button.ButtonClickedEvent confirmClickCall = new Button.ButtonClickedEvent();
		// The message bar's confirm button is wired to the menu's submit handler.
		confirmClickCall.AddListener(parentMenu.SubmitClicked);
		if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
		{
			// With no custom text, the key is chosen by the first group's maxAmount: exactly 1
			// picks the single-card key, and any other amount, such as 3, picks the plural key,
			// with that amount passed as the format argument.
			string colorKey = ((entitySelection.selectionGroups[0].maxAmount == 1) ? "match_pick_card_attached_daldedor" : "match_pick_cards_attached_daldedor");
			messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(entitySelection.AllOptionIDs), colorKey, new object[] { entitySelection.selectionGroups[0].maxAmount }, confirmClickCall);
		}
		else
		{
			string message = dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams);
			messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(entitySelection.AllOptionIDs), message, confirmClickCall);
		}
		// Called after the bar is built so the confirm button starts in the right state for the
		// cards currently chosen.
		parentMenu.SetConfirmButtonInteractability();
	}

	public override void OnLeave(BattleMenu nextMenu)
	{
		base.OnLeave(nextMenu);
		// Held cards go back only when board inspection opens; OnReturn sets the same parent and
		// options again.
		if (nextMenu is BoardInspectionMenu)
		{
			parentMenu.TempHand.ReturnHeldCards(returnedCardsMustWaitForServer: true);
		}
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		base.OnReturn(PreviousMenu);
		if (PreviousMenu is BoardInspectionMenu)
		{
			parentMenu.TempHand.SetParentCard(savedParent, validOptions);
		}
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		base.OnClose(NextMenu);
		parentMenu.TempHand.ReturnHeldCards(returnedCardsMustWaitForServer: true);
	}

	public override void OnTimerExpired()
	{
		// Only a drawer whose first option is a selection option has a drag to recall; any other
		// first option is left as is.
		if (customSelectionBuilder.Drawer.FirstDrawerOption is BaseSelectionModalOption baseSelectionModalOption)
		{
			baseSelectionModalOption.RecallDrag();
		}
	}

	public override string GetFirstCardAmongValidOptions(List<EntityOption> options)
	{
		// The first valid card is looked up in the menu's Hand, not in the temporary hand this
		// view fills.
		return parentMenu.Hand.GetFirstCardAmongValidOptions(options);
	}
}

/*
 * Builds the vertical-layout drawer for choosing an action. SetupModalDrawer titles the drawer
 * with the origin card's name, hides its close button and lists the overlay's action options below
 * a one-line description, and the cleanup, error and timer callbacks do nothing here.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK.MatchManagement.Boards.Tiles;
using UnityEngine.Events;
using UnityEngine.UI;

public class ActionSelectionOverlayCustomView_V : PlayerSelectionOverlayCustomView_V
{
	public override void CleanUp()
	{
	}

	public override void ShowSubmissionError(string errorTitle, string errorBody, string errorButtonText, Button.ButtonClickedEvent errorAction)
	{
	}

	public override void OnTimerExpired()
	{
	}

	protected override void SetupModalDrawer(PlayerSelection selection, ModalDrawerBuilder drawerBuilder)
	{
		// This is a direct cast, so pairing this view with any overlay other than an
		// ActionSelectionOverlay throws InvalidCastException here.
		ActionSelectionOverlay actionOverlay = (ActionSelectionOverlay)overlay;
		if (!MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out var cardName))
		{
			cardName = "";
		}
		// The bottom button is built with show set to false, so the drawer offers no close button
		// and the player must pick an option.
		ModalDrawerSetupData setupData = new ModalDrawerSetupData(cardName, new BottomButtonSetup(show: false, "global_close", close: true, null), GetBoardInspectionAuxSetup(overlay), ModalElementContainer.BlockerState.BLOCK, UIDrawer.ModalDrawerHeaderType.DEFAULT);
		List<ModalDrawerOption.ModalOptionSetupData> actionOptionSetupList = actionOverlay.GetActionOptionSetupList();
		// Index 0 places the selection description above the action options.
		actionOptionSetupList.Insert(0, new SimpleMessageModalOption.SimpleMessageSetupData(PlayerSelectionOverlay.GetSelectionDescription(selection), SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText));
		drawerBuilder.SetupModalDrawer(setupData, actionOptionSetupList);
	}
}

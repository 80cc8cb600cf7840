/*
 * Shows an action-choice prompt as a modal popup placed in screen space. SetupCustomSelectionUI
 * takes the option list from an ActionSelectionOverlay, puts the selection message at its top,
 * titles the popup with the originating card's name, and sizes and places it from one of two
 * regions. The later menu callbacks all act on that same serialized popup builder. Leaving hides
 * the drawer and the background, returning shows both again, and closing or timer expiry close the
 * drawer.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using RainierClientSDK.MatchManagement.Boards.Tiles;
using _Rainier.Scripts.Decorators;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ActionSelectionOverlayCustomView_H : PlayerSelectionOverlayCustomView
{
	[SerializeField]
	private Graphic bgImage;

	[SerializeField]
	private Canvas parentCanvas;

	[SerializeField]
	private RectTransform popupSidePositionRegion;

	[SerializeField]
	private RectTransform popupCentralPositionRegion;

	[SerializeField]
	[RequiredDecorator("ASOCV_H needs a modal popup builder that lives in match scene so it doesn't conflict with global popup.")]
	private ModalDrawerBuilder overlayPopup;

	public override void OnOpen(BattleMenu PreviousMenu)
	{
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		overlayPopup.CloseDrawer();
	}

	/// <summary>
	/// Unity calls this when the component or its object is deactivated; the drawer is snapped
	/// closed at once rather than animated, because a closing animation may not get to run once the
	/// object is inactive.
	/// </summary>
	protected virtual void OnDisable()
	{
		overlayPopup.Drawer.SnapClosed();
	}

	/// <summary>
	/// Leaving only hides the drawer and background, so its options stay built and OnReturn can
	/// show the same popup again without another setup call.
	/// </summary>
	public override void OnLeave(BattleMenu NextMenu)
	{
		overlayPopup.Drawer.Hide();
		bgImage.enabled = false;
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		overlayPopup.Drawer.Show();
		bgImage.enabled = true;
	}

	/// <summary>
	/// Other overlay types fall through and leave the popup untouched, so this view only builds UI
	/// when paired with an ActionSelectionOverlay.
	/// </summary>
	public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
	{
		if (overlay is ActionSelectionOverlay actionSelectionOverlay)
		{
			List<ModalDrawerOption.ModalOptionSetupData> actionOptionSetupList = actionSelectionOverlay.GetActionOptionSetupList();
			string message = dynamicStringProvider.UpdateSelectionLocStrings(selection.variableSelection.variableSelectionSettings.plLocID, selection.variableSelection.locParams);
			// Inserting at index 0 puts the localized selection message above every action option
			// in the popup.
			actionOptionSetupList.Insert(0, new SimpleMessageModalOption.SimpleMessageSetupData(message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText));
			// When no card name is found for the origin entity, the popup gets an empty title
			// instead of an unset one.
			if (!MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out var cardName))
			{
				cardName = "";
			}
			RectTransform rectTransformToDefinePopupBoundary = GetRectTransformToDefinePopupBoundary(selection);
			// The chosen region's rect width becomes the popup width, and its pivot, converted to
			// screen space through parentCanvas, becomes the popup position; SCREEN_SPACE tells
			// the popup to read that position that way.
			ModalPopupSetupData setupData = new ModalPopupSetupData(cardName, new List<BottomButtonSetup>(), GetBoardInspectionAuxSetup(actionSelectionOverlay), ModalElementContainer.BlockerState.BLOCK, rectTransformToDefinePopupBoundary.rect.width, rectTransformToDefinePopupBoundary.GetPivotInScreenSpace(parentCanvas), ModalPopupSetupData.PositionMode.SCREEN_SPACE);
			overlayPopup.SetupModalDrawer(setupData, actionOptionSetupList);
		}
	}

	public override void CleanUp()
	{
	}

	private void CloseModalPopup()
	{
		overlayPopup.CloseDrawer();
	}

	public override void ShowSubmissionError(string errorTitle, string errorBody, string errorButtonText, Button.ButtonClickedEvent errorAction)
	{
	}

	public override void OnTimerExpired()
	{
		CloseModalPopup();
	}

	/// <summary>
	/// Selections that come from a card known to CardInfo use the side region, which leaves room
	/// for that card; all others use the central region.
	/// </summary>
	private RectTransform GetRectTransformToDefinePopupBoundary(PlayerSelection selection)
	{
		if (CardInfo.Get(selection.originCardEntityID) != null)
		{
			return popupSidePositionRegion;
		}
		return popupCentralPositionRegion;
	}
}

/*
 * Shows every player's lost zone cards in a right-edge side drawer whose grid toggles between
 * players, under a fixed header title. SetupLostZoneDisplay first stops the source menu's
 * CanvasGroup from blocking raycasts. It then builds the drawer with a close button that closes
 * the source menu through a Command, and caches the grid option for SetUiInteractability.
 * SetupLostZoneInfoPanel shows a supplied stat table in the shared popup, and OnClose closes the
 * drawer and resets the header.
 */
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LostZoneDisplayCustomView_H : LostZoneDisplayCustomView
{
	[SerializeField]
	ModalDrawerBuilder sideDrawerBuilder;
	[SerializeField]
	LostZoneDisplayOverlay displayOverlay;
	[SerializeField]
	FancyHeader menuHeader;

	PlayerToggleCardDisplayGridModalOption playerToggleModalOption;
	/// <summary>
	/// Cached from the first source menu passed in; later calls reuse it rather than looking up a
	/// new menu's group.
	/// </summary>
	CanvasGroup sourceMenuCanvasGroup;

	public override void OnOpen(BattleMenu PreviousMenu)
	{
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		sideDrawerBuilder.CloseDrawer();
		menuHeader.Reset();
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
	}

	public override void SetupLostZoneDisplay(BattleMenu sourceMenu, List<Card3D> allPlayersLostZoneCards)
	{
		DisableSourceMenuRaycastBlocking(sourceMenu);

		var closeButtonPress = new Button.ButtonClickedEvent();
		closeButtonPress.AddListener(() => Command.Obtain(sourceMenu, menu => { menu.Close(); }).Execute());
		var drawerData = new HorizontalDrawerSetupData("LostZoneOverlayTitle", null, new BottomButtonSetup(true, "global_close", true, closeButtonPress, null), 
			SideDrawer.AnchorEdge.RIGHT, null, ModalElementContainer.BlockerState.CLOSE);
		var options = new List<ModalDrawerOption.ModalOptionSetupData>
		{
			new PlayerToggleCardDisplayGridModalOption.PlayerToggleCardDisplayGridSetupData(allPlayersLostZoneCards, new Vector2(2000f, -200f), MoverType.LostZoneDisplayOverlay, (sideDrawerBuilder.Drawer as SideDrawer)?.GetHeaderAssetSwapper())
		};
		sideDrawerBuilder.SetupModalDrawer(drawerData, options);

		menuHeader.Setup(PlayerID.UNKNOWN, LocalizationManager.Instance.GetString("LostZoneOverlayTitle"));
		playerToggleModalOption = sideDrawerBuilder.Drawer.GetFirstDrawerOptionOfType<PlayerToggleCardDisplayGridModalOption>();
	}

	private void DisableSourceMenuRaycastBlocking(BattleMenu sourceMenu)
	{
		// Unity's bool check treats a missing or destroyed component as false, so the lookup is
		// retried until one is found.
		if (!sourceMenuCanvasGroup)
		{
			sourceMenuCanvasGroup = sourceMenu.GetComponent<CanvasGroup>();
		}
		if (sourceMenuCanvasGroup)
		{
			sourceMenuCanvasGroup.blocksRaycasts = false;
		}
	}

	public override void SetupLostZoneInfoPanel(StatTableModalOption.StatTableSetupData statTableData)
	{
		var popupData = new ModalPopupSetupData("lost_zone_stats", null,
			new List<BottomButtonSetup> { new BottomButtonSetup(true, "global_close", true, null, null) },
			new AuxiliaryButtonSetup(false, null, null, null), ModalElementContainer.BlockerState.CLOSE, CommonPopupSettings.PopupWidth,
			Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);
		var options = new List<ModalDrawerOption.ModalOptionSetupData>
		{
			statTableData
		};

		RainierManager.instance.genericModalPopup.SetupModalDrawer(popupData, options);
	}

	public override void SetUiInteractability(bool isInteractable)
	{
		// The grid option is cached only after setup, so before then only the bottom button is
		// changed.
		if (playerToggleModalOption)
		{
			playerToggleModalOption.SetGroupToggleInteractibility(isInteractable);
			playerToggleModalOption.SetPlayerTogglesInteractability(isInteractable);
		}
		// Bottom button 0 is the close button built in SetupLostZoneDisplay.
		sideDrawerBuilder.Drawer.SetBottomButtonInteractability(0, isInteractable);
	}
}

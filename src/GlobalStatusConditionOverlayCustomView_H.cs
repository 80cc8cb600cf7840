/*
 * Shows global status effects in a side drawer anchored to the left edge. Setup builds the drawer
 * with a filtered effect list and a close button wired straight to the parent overlay's Close.
 * Refresh updates the existing list option in place, so Setup must run first to create it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalStatusConditionOverlayCustomView_H : GlobalStatusConditionOverlayCustomView
{
	[SerializeField]
	ModalDrawerBuilder sideDrawer;

	public override void Setup(GlobalStatusEffectsOverlay parentOverlay, List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects)
	{
		var closeButtonPress = new UnityEngine.UI.Button.ButtonClickedEvent();
		// Here the overlay is closed directly, not through a Command as in the other drawer views.
		closeButtonPress.AddListener(parentOverlay.Close);
		var drawerData = new HorizontalDrawerSetupData("", null, new BottomButtonSetup(true, "global_close", true, closeButtonPress, null),
			SideDrawer.AnchorEdge.LEFT, null, ModalElementContainer.BlockerState.CLOSE);
		var options = new List<ModalDrawerOption.ModalOptionSetupData> { new FilteredCardEffectListModalOption.FilteredCardEffectListSetupData(positiveEffects, negativeEffects) };
		sideDrawer.SetupModalDrawer(drawerData, options);
	}

	public override void Refresh(List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects)
	{
		sideDrawer.Drawer.GetFirstDrawerOptionOfType<FilteredCardEffectListModalOption>().UpdateCurrentEffects(positiveEffects, negativeEffects);
	}

	public override void OnOpen(BattleMenu PreviousMenu)
	{
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		// The guard avoids calling CloseDrawer again on a drawer that is already closed.
		if (sideDrawer.Drawer.IsClosed == false)
		{
			sideDrawer.CloseDrawer();
		}
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
	}
}

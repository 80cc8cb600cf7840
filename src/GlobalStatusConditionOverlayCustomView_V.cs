/*
 * Shows global status effects in a list fixed in the scene, revealed by animation in Setup and
 * cleaned up and hidden in OnClose. The parent overlay is not used, so this view wires no close
 * button. Whenever any menu is stacked on top, the UIHiddenOnCardInspection elements hide,
 * whatever that menu is, and show again on return.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalStatusConditionOverlayCustomView_V : GlobalStatusConditionOverlayCustomView
{
    [SerializeField]
	FilteredCardEffectListModalOption bakedInFilteredList;
	[SerializeField]
	AnimatedSetActive activeSetter;

	[SerializeField]
	AnimatedSetActive[] UIHiddenOnCardInspection;

	public override void Setup(GlobalStatusEffectsOverlay parentOverlay, List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects)
	{
		activeSetter.Show();
		bakedInFilteredList.Setup(null, new FilteredCardEffectListModalOption.FilteredCardEffectListSetupData(positiveEffects, negativeEffects));
	}

	public override void Refresh(List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects)
	{
		bakedInFilteredList.UpdateCurrentEffects(positiveEffects, negativeEffects);
	}

	public override void OnOpen(BattleMenu PreviousMenu)
	{
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		// The list is cleaned up before the hide animation starts.
		bakedInFilteredList.Cleanup();
		activeSetter.Hide();
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
		// No menu type check is made, unlike the discard and lost zone views.
		foreach (var target in UIHiddenOnCardInspection)
		{
			target.Hide();
		}
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		foreach (var target in UIHiddenOnCardInspection)
		{
			target.Show();
		}
	}
}

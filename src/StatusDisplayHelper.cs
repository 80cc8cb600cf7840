/*
 * Builds buff and debuff entries for a card through EffectDescriptionGenerator. It shows them
 * either in the shared modal drawer, one list per call, or in the generic modal popup with both
 * lists combined. The Show methods pick a localized title and pass the entries to the matching
 * Setup method. That method builds a close-button layout and hands it to RainierManager.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using static ModalDrawerOption;

/// <summary>
/// This exists to allow calculating what to show for our Modal Drawer and Modal Popup. There is some overlap here with the CardStatusDrawer, but there are many differences
/// as the Modal Popup version is considerably more simple in function, to just display buffs/debuffs.
/// </summary>
public class StatusDisplayHelper
{
	public static float CombinedStatusPopupWidth = 1600; //this needs to match the timeline anim on the prefab

	/// <summary>
	/// The leading true marks positive effects; the debuff version passes false together with the
	/// negative list.
	/// </summary>
	public static IEnumerable<ModalOptionSetupData> GetBuffsForCard(Card3D card, bool hideContainerOnInspect)
	{
		return EffectDescriptionGenerator.GetEntriesForEffects(true, card.cardInfo.posStatusEffects, card.cardInfo.isPlayer1, false, hideContainerOnInspect);
	}

	public static IEnumerable<ModalOptionSetupData> GetDebuffsForCard(Card3D card, bool hideContainerOnInspect)
	{
		return EffectDescriptionGenerator.GetEntriesForEffects(false, card.cardInfo.negsStatusEffects, card.cardInfo.isPlayer1, false, hideContainerOnInspect);
	}

	#region Modal Drawer Setups/Launchers

	public static void SetupStatusViewModalDrawer(string drawerName, IEnumerable<ModalOptionSetupData> contentSetup, UnityEngine.Events.UnityAction onStatusViewOpen, UnityEngine.Events.UnityAction onStatusViewClosed)
	{
		// The drawer has a single close button with the global_close label ID, and its header and
		// background are forced on.
		var setupData = new ModalDrawerSetupData(drawerName, new BottomButtonSetup(show: true, "global_close", close: true),
						new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.CLOSE, UIDrawer.ModalDrawerHeaderType.DEFAULT, forceShowHeader: true,
						ShowBackground: true, onClose: onStatusViewClosed);

		// The open callback runs before setup, even when RainierManager or its drawer is missing,
		// in which case nothing is shown.
		onStatusViewOpen?.Invoke();

		RainierManager.instance?.genericModalDrawer?.SetupModalDrawer(setupData, contentSetup);
	}

	public static bool CardHasDebuffs(Card3D card)
	{
		// A destroyed or missing card, or one without cardInfo, counts as having no debuffs.
		if (!card || card.cardInfo == null)
			return false;

		return card.cardInfo.negsStatusEffects.Count > 0;
	}

	public static bool CardHasBuffs(Card3D card)
	{
		if (!card || card.cardInfo == null)
			return false;

		return card.cardInfo.posStatusEffects.Count > 0;
	}

	public static void ShowBuffsDrawerForCard(Card3D card, UnityEngine.Events.UnityAction onStatusViewOpen, UnityEngine.Events.UnityAction onStatusViewClosed)
	{
		SetupStatusViewModalDrawer(LocalizationManager.Instance.GetString("positive_effects"), GetBuffsForCard(card, hideContainerOnInspect: true), onStatusViewOpen, onStatusViewClosed);
	}

	public static void ShowDebuffsDrawerForCard(Card3D card, UnityEngine.Events.UnityAction onStatusViewOpen, UnityEngine.Events.UnityAction onStatusViewClosed)
	{
		SetupStatusViewModalDrawer(LocalizationManager.Instance.GetString("negative_effects"), GetDebuffsForCard(card, hideContainerOnInspect: true), onStatusViewOpen, onStatusViewClosed);
	}
	#endregion


	#region Modal Popup Setups/Launchers
	/// <summary>
	/// Same flow as the drawer version, but the popup uses the fixed CombinedStatusPopupWidth and
	/// anchored positioning.
	/// </summary>
	public static void SetupStatusViewModalPopup(string drawerName, IEnumerable<ModalOptionSetupData> contentSetup, UnityEngine.Events.UnityAction onStatusViewOpen, UnityEngine.Events.UnityAction onStatusViewClosed)
	{
		var setupData = new ModalPopupSetupData(drawerName,
			new List<BottomButtonSetup>() { new BottomButtonSetup(show: true, "global_close", close: true) }, new AuxiliaryButtonSetup(),
			ModalElementContainer.BlockerState.CLOSE, width: CombinedStatusPopupWidth, onCloseAction: onStatusViewClosed, positionMode: ModalPopupSetupData.PositionMode.ANCHORED_POS);

		onStatusViewOpen?.Invoke();

		RainierManager.instance?.genericModalPopup?.SetupModalDrawer(setupData, contentSetup);
	}

	public static void ShowCombinedStatusPopupForCard(Card3D card, UnityEngine.Events.UnityAction onStatusViewOpen, UnityEngine.Events.UnityAction onStatusViewClosed)
	{
		// Both lists are cast to CardDescriptionSetupData, so any entry of another type throws
		// when ToList runs. ToList builds both lists here, before the popup receives them.
		SetupStatusViewModalPopup(LocalizationManager.Instance.GetString("status_effects"), new List<ModalOptionSetupData>()
			{new StatusEffectScreenModalOption.StatusEffectScreenSetupData(GetBuffsForCard(card, hideContainerOnInspect: true).Cast<CardDescriptionModalOption.CardDescriptionSetupData>().ToList(),
			GetDebuffsForCard(card, hideContainerOnInspect: true).Cast<CardDescriptionModalOption.CardDescriptionSetupData>().ToList())},
			onStatusViewOpen, onStatusViewClosed);
	}
	#endregion
}

/*
 * Horizontal view for picking cards that are attached to a parent card. Setup records the parent
 * card and the valid option IDs before handing off to the base hand view, and
 * PrepareHandForSelection loads them into the menu's temporary hand. The menu callbacks then give
 * the held cards back when the menu closes or yields to board inspection, and load them again on
 * return.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK.MatchManagement.Boards.Tiles;

public class AttachedSelectionCustomView_H : HandSelectionOverlayCustomView_H
{
	private AttachedCardSelectionMenu attachedCardSelectionMenu;

	private Card3D parentCard;

	private IEnumerable<string> validSelectionOptions;

	public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
	{
		attachedCardSelectionMenu = (AttachedCardSelectionMenu)overlay;
		EntitySelection entitySelection = (EntitySelection)selection.variableSelection;
		// The parent is taken from the first group that has any option, since every option's
		// parentEntityID is read as that parent; if all groups are empty, parentCard keeps its
		// earlier value.
		foreach (SelectionGroup selectionGroup in entitySelection.selectionGroups)
		{
			if (selectionGroup.validOptions.Count > 0)
			{
				parentCard = MonoSingleton<MatchManager>.instance.GetCard(selectionGroup.validOptions[0].parentEntityID);
				break;
			}
		}
		validSelectionOptions = EntitySelectionOverlay.CompileValidOptions(entitySelection.selectionGroups);
		// The base call comes last so that the parent card and valid options are already stored
		// when the base setup leads into PrepareHandForSelection.
		base.SetupCustomSelectionUI(overlay, selection);
	}

	protected override void PrepareHandForSelection(EntitySelectionOverlay handOverlay, EntitySelection entitySelection)
	{
		// The base preparation is replaced entirely: the temporary hand is filled from the parent
		// card, limited to the valid option IDs.
		attachedCardSelectionMenu.TempHand.SetParentCard(parentCard, validSelectionOptions);
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		base.OnClose(NextMenu);
		// Cards are handed back with returnedCardsMustWaitForServer set, so the return waits on
		// the server's reply.
		attachedCardSelectionMenu.TempHand.ReturnHeldCards(returnedCardsMustWaitForServer: true);
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
		base.OnLeave(NextMenu);
		// Only board inspection takes the held cards back, so the parent's cards can be seen in
		// place; OnReturn loads them again from the same stored fields.
		if (NextMenu is BoardInspectionMenu)
		{
			attachedCardSelectionMenu.TempHand.ReturnHeldCards(returnedCardsMustWaitForServer: true);
		}
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		base.OnReturn(PreviousMenu);
		if (PreviousMenu is BoardInspectionMenu)
		{
			attachedCardSelectionMenu.TempHand.SetParentCard(parentCard, validSelectionOptions);
		}
	}
}

/*
 * Puts the match into a board inspection mode. Opening clears card highlights, locks the dragging
 * and usable highlight states, switches the sidebar to inspection mode, and can park one card on a
 * dedicated mover. Closing undoes each of these steps. Use Setup to pass the card, because OnOpen
 * reads it. Leaving for another menu hides only the optional back button. Returning restores the
 * sidebar mode and the button.
 */
using UnityEngine;

public class BoardInspectionMenu : BattleMenu
{
	[SerializeField] private CardMover offsideMover;
	private Card3D currentMovingCard = null;

	/// <summary>
	/// Flag set passed to LockHighlights while the menu is open; OnClose releases it by locking OFF
	/// instead.
	/// </summary>
	HighlightView.HighlightState lockedHighlightStates = HighlightView.HighlightState.DRAGGABLE_DOWN |
															HighlightView.HighlightState.DRAGGABLE_UP |
															HighlightView.HighlightState.USABLE;

	/// <summary>
	/// Records whether the card was already on offsideMover before opening. Closing sends the card
	/// back to its previous mover only when this menu moved it.
	/// </summary>
	bool cardWasAlreadyInOffsideMover = false;

	[Header("External References")]
	[SerializeField] private AnimatedSetActive personalBackButton_optional;

	public override bool ShowBackButton => false;
	public override bool AllowBigCardInspection => true;
	public override bool AllowDeepInspectionWhileOpen => true;
	public override bool AllowHoverInspectionWhileOpen => true;
	public override bool AllowEmotePanelWhileOpen => true;

	public void Setup(Card3D card = null)
	{
		currentMovingCard = card;
		Open();
	}

	protected override void OnOpen(BattleMenu PreviousMenu)
	{
		base.OnOpen(PreviousMenu);

		MatchManager.instance.DisableAllCardHighlights(HighlightView.HighlightState.OFF);
		MatchManager.instance.LockHighlights(lockedHighlightStates);
		MatchManager.instance.MatchInfoSidebar.ToggleBoardInspectionMode(true);

		if (currentMovingCard)
		{
			if (currentMovingCard.positioner.CurrentMover == offsideMover)
			{
				cardWasAlreadyInOffsideMover = true;
			}
			else
			{
				cardWasAlreadyInOffsideMover = false;
				currentMovingCard.positioner.SetMover(offsideMover);
			}
		}

		if (personalBackButton_optional)
		{
			personalBackButton_optional.Show();
		}
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		MatchManager.instance.MatchInfoSidebar.ToggleBoardInspectionMode(false);

		if (currentMovingCard != null && cardWasAlreadyInOffsideMover == false)
		{
			currentMovingCard.positioner.GoToPreviousMover(false);
		}
		currentMovingCard = null;

		MatchManager.instance.LockHighlights(HighlightView.HighlightState.OFF);
		// Once the lock is lifted, highlights are rebuilt from what each card can currently do.
		MatchManager.instance.ReEvaluateCardsForPossibleActions();

		if (personalBackButton_optional)
		{
			personalBackButton_optional.Hide();
		}

		base.OnClose(NextMenu);
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
		base.OnLeave(NextMenu);

		if (personalBackButton_optional)
		{
			personalBackButton_optional.Hide();
		}
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		MatchManager.instance.MatchInfoSidebar.ToggleBoardInspectionMode(true);
		base.OnReturn(PreviousMenu);

		if (personalBackButton_optional)
		{
			personalBackButton_optional.Show();
		}
	}

	public override string AssociatedMessage => "INSPECTION MODE";
}

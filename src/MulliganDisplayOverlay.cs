/*
 * Battle menu that displays mulligans. Open stores them, shows the overlay and hands the data to a
 * MulliganCustomView. Each lifecycle hook runs the base BattleMenu behaviour before passing the
 * event on to that view.
 */
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using _Rainier.Scripts;
using _Rainier.Scripts.Decorators;
using static MulliganController;

public class MulliganDisplayOverlay : BattleMenu
{
	#region SerializeFields

	[SerializeField]
	[Header("Internal References")]
	private AnimatedSetActive activeSetter;

	[SerializeField]
	private MulliganCustomView customView;

	#endregion

	private List<Mulligan> mulligans;

	protected override BattleMenuCustomView CustomView { get { return this.customView; } }
	public override bool ShowBackButton { get { return true; } }

	/// <summary>
	/// Reports true in every state.
	/// </summary>
	public bool IsAwaitingSelection { get { return true; } }

	public void Open(string playerName, PlayerID whichPlayer, List<Mulligan> mulligans, BottomButtonSetup bottomSetup)
	{
		// A second Open while the menu is already open is ignored, so the first setup stays in
		// place.
		if (this.isOpen)
			return;

		this.mulligans = mulligans;
		activeSetter.Show();

		this.customView.SetupDisplay(this, playerName, whichPlayer, mulligans, bottomSetup);

		this.Open();
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		// While pauseClose is set, the close is dropped entirely: neither the overlay, the view
		// nor the base menu closes.
		if (pauseClose)
			return;
		this.activeSetter.Hide();
		this.customView.OnClose(NextMenu);
		base.OnClose(NextMenu);
	}


	//-----CUSTOM BATTLE MENU VIEW CALLS----
	#region BattleMenu Specific

	protected override void OnOpen(BattleMenu PreviousMenu)
	{
		base.OnOpen(PreviousMenu);
		this.customView.OnOpen(PreviousMenu);
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
		base.OnLeave(NextMenu);
		this.customView.OnLeave(NextMenu);
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		base.OnReturn(PreviousMenu);
		this.customView.OnReturn(PreviousMenu);
	}

	#endregion
}

/*
 * Abstract view for showing discarded cards, adding setup and interactability hooks to
 * BattleMenuCustomView.
 */
using System.Collections.Generic;

public abstract class DiscardDisplayCustomView : BattleMenuCustomView
{
	public abstract void SetupDiscardDisplay(BattleMenu sourceMenu, List<Card3D> cards, string headerLocID);
	public abstract void SetUiInteractability(bool isInteractable);
}

/*
 * Abstract view for the lost zone display: every player's cards, a stat info panel and
 * interactability control.
 */
using System.Collections.Generic;

public abstract class LostZoneDisplayCustomView : BattleMenuCustomView
{
	public abstract void SetupLostZoneDisplay(BattleMenu sourceMenu, List<Card3D> allPlayersLostZoneCards);
	public abstract void SetupLostZoneInfoPanel(StatTableModalOption.StatTableSetupData statTableData);
	public abstract void SetUiInteractability(bool isInteractable);
}

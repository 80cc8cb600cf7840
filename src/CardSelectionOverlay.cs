/// <summary>
/// Card selection overlay will allow you to see the details of the card, but we're locking
/// most interactions since we want players to make card selections. Can allow for closures.
/// </summary>
public class CardSelectionOverlay : EntitySelectionOverlay
{
	public override bool AllowDeepInspectionWhileOpen { get { return true; } }

	public override void OnClose(BattleMenu NextMenu)
	{
		base.OnClose(NextMenu);
	}
}

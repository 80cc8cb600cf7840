/// <summary>
/// Abstract BattleMenu type that adds no members, usable as a shared base or type check.
/// </summary>
public abstract class BasePlayerSelectionOverlay : BattleMenu
{
}

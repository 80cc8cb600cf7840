/// <summary>
/// Filter tab that reports a status effect quality and adds nothing to its base.
/// </summary>
public class StatusConditionTypeFilterTab : GenericEnumFilterTab<GlobalStatusEffectsOverlay.StatusEffectQuality>
{

}

/// <summary>
/// Quality filter group; SetupCategoryCounts puts the positive count at index 0 and the negative
/// count at index 1.
/// </summary>
public class StatusConditionTypeFilterGroup : GenericEnumFilterGroup<GlobalStatusEffectsOverlay.StatusEffectQuality>
{
    public void SetupCategoryCounts(int numPositive, int numNegative)
    {
        SetCountsForCategories(new[] {numPositive,numNegative});
    }
}

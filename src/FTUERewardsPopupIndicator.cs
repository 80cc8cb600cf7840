/// <summary>
/// Indicator for the rewards popup: every element yields focus, only CollectRewards counts as a
/// transition, and the element is returned as its integer position.
/// </summary>
public class FTUERewardsPopupIndicator : RainierScreenIndicator
{
    [UnityEngine.SerializeField]
    private RewardsPopupButtonController.RewardsPopupElement element;

    public FTUERewardsPopupIndicator()
    {
        this.screenType = RainierScreenIndicator.ScreenType.RewardsPopup;
    }

    protected override int GetElementPos()
    {
        this.SetTransition(this.element == RewardsPopupButtonController.RewardsPopupElement.CollectRewards);
        this.SetYieldFocus(true);
        return (int) this.element;
    }
}

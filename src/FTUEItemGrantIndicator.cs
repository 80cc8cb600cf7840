/// <summary>
/// Indicator for the item grant screen: every element yields focus, only Done counts as a
/// transition, and the element is returned as its integer position.
/// </summary>
public class FTUEItemGrantIndicator : RainierScreenIndicator
{
    [UnityEngine.SerializeField]
    private ItemGrantButtonController.ItemGrantElement element;

    public FTUEItemGrantIndicator() => this.screenType = RainierScreenIndicator.ScreenType.ItemGrant;

    protected override int GetElementPos()
    {
        this.SetTransition(this.element == ItemGrantButtonController.ItemGrantElement.Done);
        this.SetYieldFocus(true);
        return (int) this.element;
    }
}

/// <summary>
/// Indicator for the social screen: focus-only comes from the inspector, Customize, Back and Home
/// count as transitions, and the element is returned as its integer position.
/// </summary>
public class FTUESocialIndicator : RainierScreenIndicator
{
    [UnityEngine.SerializeField]
    private SocialScreenButtonController.SocialScreenElement element;
    [UnityEngine.SerializeField]
    private bool onlyFocus;

    public FTUESocialIndicator() => this.screenType = RainierScreenIndicator.ScreenType.Social;

    protected override int GetElementPos()
    {
        this.SetFocusOnly(this.onlyFocus);
        this.SetTransition(this.element == SocialScreenButtonController.SocialScreenElement.Customize || this.element == SocialScreenButtonController.SocialScreenElement.Back || this.element == SocialScreenButtonController.SocialScreenElement.Home);
        return (int) this.element;
    }
}

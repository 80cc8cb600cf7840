/// <summary>
/// Indicator for the deck screen that sets drawer, transition, yield-focus and screen-wait options
/// from the chosen element and returns it as its integer position.
/// </summary>
public class FTUEDeckIndicator : RainierScreenIndicator
{
    [UnityEngine.SerializeField]
    private DeckScreenButtonController.DeckScreenElement element;

    public FTUEDeckIndicator() => this.screenType = RainierScreenIndicator.ScreenType.Deck;

    protected override int GetElementPos() {
        // DeckDrawer always attaches the deck screen's drawer; Deck attaches it only outside
        // landscape.
        if (this.element == DeckScreenButtonController.DeckScreenElement.DeckDrawer || !GameManager.IsLandscapeAspectRatio() && this.element == DeckScreenButtonController.DeckScreenElement.Deck)
            this.SetDrawer(ManagerSingleton<RainierManager>.instance._mainMenuController.deckScreenButtonController.GetDrawer());
        this.SetTransition(this.element == DeckScreenButtonController.DeckScreenElement.Home || this.element == DeckScreenButtonController.DeckScreenElement.Back || this.element == DeckScreenButtonController.DeckScreenElement.EditDeck);
        // Deck and MakeActive yield focus; MakeActive also waits for the play screen controller.
        this.SetYieldFocus(this.element == DeckScreenButtonController.DeckScreenElement.Deck || this.element == DeckScreenButtonController.DeckScreenElement.MakeActive);
        if (this.element == DeckScreenButtonController.DeckScreenElement.MakeActive)
            this.SetWaitForScreen(ManagerSingleton<RainierManager>.instance._mainMenuController.playScreenController);
        return (int) this.element;
    }
}

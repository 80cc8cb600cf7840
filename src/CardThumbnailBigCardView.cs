using PathologicalGames;

public class CardThumbnailBigCardView : CardThumbnailCellView
{
    /// <summary>
    /// Overridden card stack clicking behavior.
    /// </summary>
    /// <param name="clickedStack">Target data.</param>
    protected override void ClickBehavior(ArchetypeDBCards clickedStack)
    {
        // Opens the big card overlay instead of the add-card overlay. Right-clicks also arrive
        // here through OnRightClick.
        RainierManager.instance._mainMenuController.overlays.bigCardOverlay.Setup(clickedStack);
    }
}

using System.Collections.Generic;

public class DebugFavoritesPanel : DebugCommandSetDisplayPanel
{
    // Favorites panel is set initially, but can be lazy loaded when loading custom commands.
    private DebugCommandSet targetCommandSet;
    
    protected override void ReflectChangesToFavoriteStatus()
    {
    }

    protected override IReadOnlyList<string> GetDisplayedCommandList()
    {
        // First time we ask for our displayed command list, grab it from the layover
        // This prevents us from grabbing the instance before it is created
        if (targetCommandSet == null)
            targetCommandSet = parentLayover.FavoriteCommands;
        return targetCommandSet.Commands;
    }

    protected override DebugCommandSet GetCommandSetForModification()
    {
        // Null until GetDisplayedCommandList has run once; PopulateElements then falls back to the
        // favourites.
        return targetCommandSet;
    }

    protected override void AssignLoadedCommandSet(DebugCommandSet loadedCommandSet)
    {
        base.AssignLoadedCommandSet(loadedCommandSet);

        targetCommandSet = loadedCommandSet;
    }
}

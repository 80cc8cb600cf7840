public class DebugCommandSetFilePanel : DebugCommandSetDisplayPanel
{
    /// <summary>
    /// Null until a file is loaded; until then no command is listed.
    /// </summary>
    private DebugCommandSet lo;

    protected override System.Collections.Generic.IReadOnlyList<string> GetDisplayedCommandList()
    {
        return lo?.Commands ?? System.Array.Empty<string>();
    }

    protected override DebugCommandSet GetCommandSetForModification()
    {
        return lo;
    }

    protected override void ReflectChangesToFavoriteStatus()
    {
    }

    protected override void AssignLoadedCommandSet(DebugCommandSet loadedCommandSet)
    {
        base.AssignLoadedCommandSet(loadedCommandSet);
        
        // Null when the chosen file is gone, because LoadFromFile returns null in that case.
        lo = loadedCommandSet;
    }
}

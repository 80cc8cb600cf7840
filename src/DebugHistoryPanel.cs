/*
 * Command set panel that lists the command runner's history, with entries acting on the layover's
 * favorites; clearing drops the runner's history and then rebuilds the list.
 */
using System.Collections.Generic;

/// <summary>
/// This panel is designed specifically for displaying command history.
/// </summary>
public class DebugHistoryPanel : DebugCommandSetDisplayPanel
{
    protected override IReadOnlyList<string> GetDisplayedCommandList()
    {
        return parentLayover.CommandRunner.CommandHistory;
    }

    protected override DebugCommandSet GetCommandSetForModification()
    {
        return parentLayover.FavoriteCommands;
    }

    public void ClearHistory()
    {
        parentLayover.CommandRunner.ClearHistory();
        RefreshContents();
    }

    protected override void ReflectChangesToFavoriteStatus()
    {
    }
}

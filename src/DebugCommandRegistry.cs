// The game's own debug console: the commands known by name, each name registered once.
using System;
using System.Collections.Generic;

public class DebugCommandRegistry
{
    private readonly Dictionary<string, DebugCommandDefinition> commandsByName = new Dictionary<string, DebugCommandDefinition>(StringComparer.OrdinalIgnoreCase);
    private readonly List<DebugCommandDefinition> commandsInOrder = new List<DebugCommandDefinition>();

    /// <summary>
    /// Returns false and keeps the first command when the name is already taken.
    /// </summary>
    public bool RegisterCommand(DebugCommandDefinition command)
    {
        if (command == null || string.IsNullOrEmpty(command.Name) || commandsByName.ContainsKey(command.Name))
        {
            return false;
        }

        commandsByName.Add(command.Name, command);
        commandsInOrder.Add(command);
        return true;
    }

    public bool TryGetCommand(string name, out DebugCommandDefinition command)
    {
        command = null;
        return name != null && commandsByName.TryGetValue(name, out command);
    }

    public IEnumerable<DebugCommandDefinition> AllRegisteredCommands => commandsInOrder;
}

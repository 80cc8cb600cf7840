// The game's own debug console: runs registered commands from console strings or arguments and keeps their history.
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class DebugCommandRunner
{
    private readonly DebugCommandRegistry registry;
    /// <summary>
    /// Newest entry sits at index 0; an entry already present is moved to the front instead of
    /// being added again.
    /// </summary>
    private readonly List<string> commandHistory = new List<string>();

    public DebugCommandRunner(DebugCommandRegistry registry)
    {
        this.registry = registry;
    }

    /// <summary>
    /// Console strings of the commands run, most recent first.
    /// </summary>
    public IReadOnlyList<string> CommandHistory => commandHistory;

    public void ClearHistory()
    {
        commandHistory.Clear();
    }

    /// <summary>
    /// Runs a console string: the command name, then arguments separated by spaces, each either a value
    /// (taken by the parameters in order) or Name=value; double quotes keep spaces inside a value.
    /// </summary>
    public DebugCommandDefinition.ResultCode ParseAndRunCommandFromCommandLine(string commandLine)
    {
        // Empty, null or all-whitespace input gives no tokens and is reported as an unknown
        // command, with no warning logged.
        List<string> tokens = Tokenize(commandLine);
        if (tokens.Count == 0)
        {
            return DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND;
        }

        List<CommandArgument> arguments = new List<CommandArgument>();
        foreach (string token in tokens.Skip(1))
        {
            // A token like Count=3 becomes a named argument (Count, 3); a token with no '=' or one
            // starting with it, as in =3, becomes a positional value as a whole.
            int separator = token.IndexOf('=');
            arguments.Add(separator > 0
                ? new CommandArgument(token.Substring(0, separator), token.Substring(separator + 1))
                : new CommandArgument(null, token));
        }

        return RunCommandByName(tokens[0], arguments);
    }

    public DebugCommandDefinition.ResultCode RunCommandByName(string commandName, params CommandArgument[] arguments)
    {
        return RunCommandByName(commandName, (IEnumerable<CommandArgument>)arguments);
    }

    public DebugCommandDefinition.ResultCode RunCommandByName(string commandName, IEnumerable<CommandArgument> arguments)
    {
        if (!registry.TryGetCommand(commandName, out DebugCommandDefinition command))
        {
            UnityEngine.Debug.LogWarning($"No debug command named '{commandName}' is registered.");
            return DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND;
        }

        return RunCommand(command, arguments);
    }

    public DebugCommandDefinition.ResultCode RunCommand(DebugCommandDefinition command, IEnumerable<IDebugCommandArgumentProvider> argumentProviders)
    {
        // Providers are read lazily here; each ToArgument is taken once, when the private overload
        // copies the sequence into a list.
        IEnumerable<CommandArgument> arguments = argumentProviders == null
            ? Enumerable.Empty<CommandArgument>()
            : argumentProviders.Select(provider => provider.ToArgument);
        return RunCommand(command, arguments);
    }

    private DebugCommandDefinition.ResultCode RunCommand(DebugCommandDefinition command, IEnumerable<CommandArgument> arguments)
    {
        // The list is built once so the same arguments feed both the history entry and the run.
        List<CommandArgument> argumentList = arguments?.ToList() ?? new List<CommandArgument>();
        // The entry is recorded before the command runs, so runs that fail or throw are in the
        // history too.
        InjectHistoryEntry(command, argumentList);
        return command.Run(argumentList);
    }

    /// <summary>
    /// Adds the console string of a command with its arguments to the history without running it.
    /// </summary>
    public void InjectHistoryEntry(DebugCommandDefinition command, IEnumerable<CommandArgument> arguments)
    {
        StringBuilder line = new StringBuilder(command.Name);
        foreach (CommandArgument argument in arguments ?? Enumerable.Empty<CommandArgument>())
        {
            line.Append(' ').Append(argument);
        }

        string entry = line.ToString();
        // Removing an equal string first moves a repeated command to the front instead of storing
        // a duplicate.
        commandHistory.Remove(entry);
        commandHistory.Insert(0, entry);
    }

    public bool IsCommandUsable(string commandName)
    {
        return registry.TryGetCommand(commandName, out DebugCommandDefinition command) && command.IsContextValid;
    }

    public static string ExtractCommandNameFromConsoleString(string consoleString)
    {
        List<string> tokens = Tokenize(consoleString);
        // Returns an empty string, not null, when the console string has no tokens.
        return tokens.Count > 0 ? tokens[0] : string.Empty;
    }

    /// <summary>
    /// Splits on whitespace outside double quotes; for example, give "red card" Count=3 yields
    /// three tokens: give, red card and Count=3.
    /// </summary>
    private static List<string> Tokenize(string line)
    {
        List<string> tokens = new List<string>();
        if (string.IsNullOrEmpty(line)) return tokens;

        StringBuilder current = new StringBuilder();
        bool inQuotes = false;
        bool hasToken = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            // Inside quotes, a backslash before a quote adds a literal quote; anywhere else a
            // backslash is an ordinary character.
            if (c == '\\' && inQuotes && i + 1 < line.Length && line[i + 1] == '"')
            {
                current.Append('"');
                i++;
            }
            else if (c == '"')
            {
                // The quote itself is dropped; marking a token here means "" yields an empty token
                // rather than nothing.
                inQuotes = !inQuotes;
                hasToken = true;
            }
            else if (char.IsWhiteSpace(c) && !inQuotes)
            {
                // Runs of whitespace produce no empty tokens, since a token is only added when
                // something was read.
                if (hasToken) tokens.Add(current.ToString());
                current.Clear();
                hasToken = false;
            }
            else
            {
                current.Append(c);
                hasToken = true;
            }
        }

        // Flushes the last token; an unclosed quote keeps the rest of the line inside it.
        if (hasToken) tokens.Add(current.ToString());
        return tokens;
    }
}

#define ENABLE_DEBUG
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Game.Tests
{
    // Job 67: the debug console's command-set files and the command stub generator. DebugLayover and the command
    // registry are not in the build yet. (ENABLE_DEBUG as in the game's debug build: the save call is conditional.)
    public class DebugTests : EngineTest
    {
        [Fact]
        public void CommandSetIsSavedListedAndLoadedBackNewestFirst()
        {
            var set = DebugCommandSet.LoadOrCreate("Favourites", false);
            Assert.Empty(set.Commands);
            set.Add("ListCommands");
            set.Add("Set prefsMatchTimer -1");
            set.Add("PrintHierarchy");
            set.MoveCommandToFront("ListCommands");
            set.Remove("NotThere");
            set.SaveToDefaultDirectory("Favourites");

            Assert.Equal(new[] { "Favourites" }, DebugCommandSet.GetFilenamesInDefaultSaveDirectory());
            var loaded = DebugCommandSet.LoadOrCreate("Favourites", true);
            Assert.Equal("Favourites", loaded.Name);
            Assert.Equal(new[] { "ListCommands", "PrintHierarchy", "Set prefsMatchTimer -1" }, loaded.Commands);
            Assert.True(loaded.IsCommandRegistered("PrintHierarchy"));
        }

        private static MethodBase Heal(string target, [CommandDefinitionFileGenerator.ParamRange(1, 5)] float amount, bool log = false, int times = 1) => null;

        [Fact]
        public void StubGeneratorDeclaresOneParamDefinitionPerParameter()
        {
            string stub = CommandDefinitionFileGenerator.ConvertMethodToCommandDefinitionClass(typeof(DebugTests).GetMethod(nameof(Heal), BindingFlags.NonPublic | BindingFlags.Static));
            var lines = stub.Split('\n').Select(l => l.TrimEnd('\r')).ToList();

            Assert.Equal("public class HealCommand : DebugCommandDefinition", lines[0]);
            Assert.Contains("    public static string CommandName = \"Heal\";", lines);
            Assert.Contains("    public static ParamDefinition targetParam = new ParamDefinition(\"target\", new ParamDefinition.Constraints(typeof(string), true));", lines);
            Assert.Contains("    public static ParamDefinition amountParam = new ParamDefinition(\"amount\", new ParamDefinition.Constraints(typeof(float),  new Vector2(1, 5), false, true));", lines);
            Assert.Contains("    public static ParamDefinition logParam = new ParamDefinition(\"log\", new ParamDefinition.Constraints(typeof(bool),   false));", lines);
            Assert.Contains("    public static ParamDefinition timesParam = new ParamDefinition(\"times\", new ParamDefinition.Constraints(typeof(int),    timesOptions, false));", lines);
        }

        // Rules: registry names are unique and case-blind; the runner tokenizes quotes and Name=value, checks parameters,
        // keeps history newest first; the variable registry keeps the first variable and Set only reaches known names.
        [Fact]
        public void RunnerParsesArgumentsChecksParametersAndSetsOnlyRegisteredVariables()
        {
            var registry = new DebugCommandRegistry();
            var runner = new DebugCommandRunner(registry);
            var variables = new DebugVariableRegistry();
            var given = new List<string>();
            var text = new ParamDefinition("Text", ParamDefinition.Constraints.ForString());
            var count = new ParamDefinition("Count", ParamDefinition.Constraints.ForDropdown(new[] { "one", "two" }, false));
            DelegatedDebugCommand echo = null;
            echo = new DelegatedDebugCommand("", "Echo", () => { given.Add(string.Join("|", echo.Parameters.Select(p => p.Name))); return DebugCommandDefinition.ResultCode.SUCCESS; }, new[] { text, count });
            Assert.True(registry.RegisterCommand(echo));
            Assert.False(registry.RegisterCommand(new DelegatedDebugCommand("", "ECHO", () => DebugCommandDefinition.ResultCode.FAILURE_EXCEPTION)));
            Assert.True(registry.RegisterCommand(new DelegatedDebugCommand("", "Boom", () => throw new System.InvalidOperationException())));
            Assert.True(registry.RegisterCommand(new DelegatedDebugCommand("", "Locked", () => DebugCommandDefinition.ResultCode.SUCCESS, () => false)));
            Assert.True(registry.RegisterCommand(new DebugConsoleScreen.SetVariableCommand(variables)));

            Assert.Equal(DebugCommandDefinition.ResultCode.SUCCESS, runner.ParseAndRunCommandFromCommandLine("echo \"two words\" Count=two"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET, runner.ParseAndRunCommandFromCommandLine("Echo Count=1"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_PARAM_NOT_PARSEABLE, runner.ParseAndRunCommandFromCommandLine("Echo hi three"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET, runner.ParseAndRunCommandFromCommandLine("Echo a 1 extra"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND, runner.ParseAndRunCommandFromCommandLine("Nope"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_EXCEPTION, runner.RunCommandByName("Boom"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_INVALID_CONTEXT, runner.RunCommandByName("Locked"));
            Assert.False(runner.IsCommandUsable("Locked"));
            Assert.Single(given);
            Assert.Equal("Locked", runner.CommandHistory[0]);
            Assert.Contains("Echo \"two words\" Count=two", runner.CommandHistory);

            string submitted = null;
            var name = new DebugTextField.SetupParams("Name", "playerName", DataScope.Global, v => submitted = v, () => "Ash");
            Assert.True(variables.RegisterVariable(name));
            Assert.False(variables.RegisterVariable(new DebugTextField.SetupParams("Other", "playerName", DataScope.Global, null, () => "Gary")));
            Assert.Equal(DebugCommandDefinition.ResultCode.SUCCESS, runner.ParseAndRunCommandFromCommandLine("Set playerName \"Red Cap\""));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_INVALID_CONTEXT, runner.ParseAndRunCommandFromCommandLine("Set unknown 1"));
            Assert.Equal("Red Cap", variables.GetVariable("playerName").Value);
            Assert.Equal("Red Cap", submitted);
            Assert.Null(variables.GetVariable("unknown"));
        }
    }
}

#define ENABLE_DEBUG
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Player;

namespace Game.Tests
{
    // Job 67: the debug layover and its console; then the command-set files, the stub generator and the runner's rules.
    // (ENABLE_DEBUG as in the game's debug build: the save and toggle calls are conditional.)
    public class DebugTests : EngineTest
    {

        // Job 67 (and job 4's environment switch): in the development build the DebugManager creates its layover from
        // the prefab and registers its commands as the start initializes it. The layover starts hidden and opens; its
        // console answers typed commands (the built-in ones, the manager's, an unknown one), and an environment command
        // switches the server environment and restarts the game.
        [Fact]
        public void StartCreatesTheLayoverWhoseConsoleRunsCommandsAndSwitchesTheEnvironment()
        {
            var versions = LANNOLIX.Build.GameVersionInfo.instance;
            versions.serverEnvs.Add(new LANNOLIX.Build.ServerEnv { envName = "STAGE", apiPath = "http://localhost:8081/" });
            try
            {
                SceneContent.StartGame();
                Assert.True(Engine.RunUntil(() => DebugManager.instance && DebugManager.instance.isInitialized, 600));
                Engine.Step();
                var first = GameManager.instance;
                var layover = DebugLayover.instance;
                Assert.NotNull(layover);
                Assert.False(layover.IsOpen);

                layover.Toggle();
                Assert.True(layover.IsOpen && layover.EasyDebug.IsVisible);
                var console = layover.DebugConsole;
                var input = console.GetComponentInChildren<TMPro.TMP_InputField>(true);
                foreach (var command in new[] { "ListCommands ShowParamInfo=false", "PrintHierarchy PrintCommands=false", "Nope" })
                {
                    input.text = command;
                    console.SubmitConsoleInput();
                }
                var lines = console.consoleTMP.text.Split('\n').Select(l => l.Replace("<color=white>LOG: </color>", "")).ToList();
                int listed = lines.IndexOf("Running: ListCommands ShowParamInfo=false");
                Assert.Equal(new[] { "ListCommands", "ListVars", "Set", "RunLegacyCommand", "Clear", "PrintHierarchy", "SetVar",
                    "PrintResolution", "SwitchEnv_LOCAL", "SwitchEnv_STAGE", "PrintSpecs", "PrintMetrics", "ReloadScene" }, lines.Skip(listed + 1).Take(13));
                int hierarchy = lines.IndexOf("Running: PrintHierarchy PrintCommands=false");
                Assert.Equal(new[] { "Root", "    Settings", "    Environment", "    Performance", "    SceneUtils" }, lines.Skip(hierarchy + 1).Take(5));
                Assert.Equal(2, lines.Count(l => l == "Command completed with result: SUCCESS"));
                Assert.Contains("<color=red>ERROR: </color>Command completed with result: FAILURE_COMMAND_NOT_FOUND", lines);
                Assert.Equal("", input.text);

                input.text = "SwitchEnv_STAGE";
                console.SubmitConsoleInput();
                Assert.Equal("STAGE", versions.activeServerEnv.envName);
                Assert.True(Engine.RunUntil(() => GameManager.instance && GameManager.instance != first, 120));
                Assert.Equal(GameManager.StartupSceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
            finally
            {
                versions.serverEnvs.RemoveAll(e => e.envName == "STAGE");
            }
        }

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

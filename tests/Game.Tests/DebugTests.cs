#define ENABLE_DEBUG
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Job 67: the debug layover and its console; then the command-set files, the stub generator and the runner's rules.
    // (ENABLE_DEBUG as in the game's debug build: the save and toggle calls are conditional.)
    public class DebugTests : EngineTest
    {

        private static T Make<T>(string name, Component parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // Job 67: the layover as its prefab holds it (canvas, navigation with the easy-debug and console screens, panel and
        // persistent navigations) starts hidden; its toggle button opens it, and a command typed in the console and
        // submitted is run and answered in the console text.
        [Fact]
        public void LayoverOpensAndTheConsoleRunsATypedCommand()
        {
            var go = new GameObject("DebugLayover");
            go.SetActive(false);
            var layover = go.AddComponent<DebugLayover>();
            Set(layover, "debugLayoverCanvas", go.AddComponent<Canvas>());
            Set(layover, "debugLayoverCanvasGroup", go.AddComponent<CanvasGroup>());
            Set(layover, "unusedUiElementParent", Make<Transform>("Unused", layover));
            var nav = Make<DebugLayoverNavigation>("Navigation", layover);
            var screens = Make<DebugScreenNavigation>("Screens", nav);
            Set(screens, "headerText", Make<TMPro.TextMeshProUGUI>("Header", screens));
            var easy = Make<EasyDebugScreen>("EasyDebug", screens);
            Set(easy, "screenCanvas", Make<Canvas>("Canvas", easy));
            var console = Make<DebugConsoleScreen>("Console", screens);
            Set(console, "screenCanvas", Make<Canvas>("Canvas", console));
            console.consoleCanvas = Make<Canvas>("ConsoleCanvas", console);
            console.consoleTMP = Make<TMPro.TextMeshProUGUI>("ConsoleText", console);
            console.consoleScrollRect = Make<UnityEngine.UI.ScrollRect>("Scroll", console);
            var input = Make<TMPro.TMP_InputField>("Input", console);
            Set(console, "consoleInput", input);
            Set(screens, "groups", new List<DebugLayoverScreen> { easy, console });
            var panels = Make<DebugPanelNavigation>("Panels", nav);
            Set(panels, "groups", new List<DebugLayoverPanel>());
            Set(panels, "timedMessage", Make<TMPro.TextMeshProUGUI>("TimedMessage", panels));
            var persistent = Make<DebugPersistentUiNavigation>("Persistent", nav);
            Set(persistent, "groups", new List<DebugLayoverUiGroup>());
            Set(nav, "screenNavigation", screens);
            Set(nav, "panelNavigation", panels);
            Set(nav, "persistentUiNavigation", persistent);
            Set(layover, "navigation", nav);
            go.SetActive(true);
            Engine.Step();
            Assert.False(layover.IsOpen);

            layover.Toggle();
            Assert.True(layover.IsOpen && easy.IsVisible);
            input.text = "ListCommands ShowParamInfo=false";
            console.SubmitConsoleInput();
            input.text = "Nope";
            console.SubmitConsoleInput();

            var lines = console.consoleTMP.text.Split('\n').Select(l => l.Replace("<color=white>LOG: </color>", "")).ToList();
            Assert.Equal(new[] { "Running: ListCommands ShowParamInfo=false", "ListCommands", "ListVars", "Set", "RunLegacyCommand", "Clear" }, lines.Take(6));
            Assert.Contains("Command completed with result: SUCCESS", lines);
            Assert.Contains("<color=red>ERROR: </color>Command completed with result: FAILURE_COMMAND_NOT_FOUND", lines);
            Assert.Equal("", input.text);
            Assert.Equal(new[] { "ListCommands ShowParamInfo=false" }, layover.CommandRunner.CommandHistory);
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

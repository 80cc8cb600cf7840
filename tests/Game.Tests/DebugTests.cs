/*
 * Tests the game's debug tooling at two levels. The scene tests drive the layover through
 * simulated keys and clicks (SceneBuilding) and advance frames with Engine until a condition
 * holds. The other tests call the tooling directly: a command set saved to and reloaded from the
 * default directory, the stub generator fed a private method found by reflection, and a registry,
 * runner and variable registry wired together by hand. C# requires the define before any using
 * directive.
 */
#define ENABLE_DEBUG
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Player;

namespace Game.Tests
{
    // The debug layover and its console; then the command-set files, the stub generator and the runner's rules.
    // (ENABLE_DEBUG as in the game's debug build: the save and toggle calls are conditional.)
    public class DebugTests : EngineTest
    {

        // In the development build the DebugManager creates its layover from
        // the prefab and registers its commands as the start initializes it. The layover starts hidden; once the hub is up
        // (the start-up scene unloaded: the prefab's rows outlive it) the backquote key opens it on its directories, a
        // directory's button shows its commands and Back returns. Its console tab runs
        // commands typed and submitted with Enter (a built-in one; an environment the version info does not list is not
        // found; the local environment's switch restarts the game).
        [Fact]
        public void TheKeyOpensTheLayoverWhoseConsoleRunsTypedCommandsOnEnter()
        {
            SceneBuilding.Hub();
            // Kept so the restart at the end can be told apart from this instance.
            var first = GameManager.instance;
            var layover = DebugLayover.instance;
            Assert.False(layover.IsOpen);

            SceneBuilding.Key(KeyCode.BackQuote);
            Assert.True(layover.IsOpen && layover.EasyDebug.IsVisible);
            // Re-queried on each call, so it reflects whichever directory the last click opened.
            string[] Shown() => layover.EasyDebug.GetComponentsInChildren<DebugLayoverUiElement>().Select(e => e.DisplayName).ToArray();
            Assert.Equal(new[] { "Settings", "Environment", "Performance", "SceneUtils" }, Shown());
            // Index 1 is the second directory button, Environment in the order asserted above,
            // whose only command is SwitchEnv_LOCAL.
            SceneBuilding.Click(layover.EasyDebug.GetComponentsInChildren<DebugLayoverDirectoryButton>()[1].GetComponent<Button>());
            Assert.Equal(new[] { "SwitchEnv_LOCAL" }, Shown());
            SceneBuilding.Click(layover.EasyDebug.transform.Find("Canvas/Back").GetComponent<Button>());
            Assert.Equal(4, Shown().Length);

            // Switching to the console tab hides the directory view, as the next assert checks.
            SceneBuilding.Click(layover.Navigation.Screens.transform.Find("Tabs/Console").GetComponent<Button>());
            var console = layover.DebugConsole;
            Assert.True(console.IsVisible && !layover.EasyDebug.IsVisible);
            var input = console.GetComponentInChildren<TMPro.TMP_InputField>();
            // The click focuses the field so that the typed text and Return reach it.
            SceneBuilding.Click(input);
            // One command that succeeds and one that fails, so both outcomes appear in the log.
            foreach (var command in new[] { "PrintHierarchy PrintCommands=false", "SwitchEnv_PROD" })
            {
                SceneBuilding.Type(input, command);
                SceneBuilding.Key(KeyCode.Return);
            }
            // Only the white LOG prefix is stripped; error lines keep their red prefix, which is
            // why the failure is matched with it on the assert below.
            var lines = console.consoleTMP.text.Split('\n').Select(l => l.Replace("<color=white>LOG: </color>", "")).ToList();
            int hierarchy = lines.IndexOf("Running: PrintHierarchy PrintCommands=false");
            // With PrintCommands=false only the directories follow Root, each indented by four
            // spaces.
            Assert.Equal(new[] { "Root", "    Settings", "    Environment", "    Performance", "    SceneUtils" }, lines.Skip(hierarchy + 1).Take(5));
            // Exactly one success: PrintHierarchy's. SwitchEnv_PROD fails.
            Assert.Equal(1, lines.Count(l => l == "Command completed with result: SUCCESS"));
            int prod = lines.IndexOf("Running: SwitchEnv_PROD");
            // The error search starts at the PROD line, so it can only match that command's
            // failure.
            Assert.True(prod > hierarchy && lines.IndexOf("<color=red>ERROR: </color>Command completed with result: FAILURE_COMMAND_NOT_FOUND", prod) > prod);
            Assert.Equal("", input.text);

            SceneBuilding.Type(input, "SwitchEnv_LOCAL");
            SceneBuilding.Key(KeyCode.Return);
            // The environment is switched before the restart completes, so it can be read at once.
            Assert.Equal("LOCAL", LANNOLIX.Build.GameVersionInfo.instance.activeServerEnv.envName);
            // The first check guards against a destroyed instance; a new GameManager marks the
            // restart. The wait allows up to 120 frames.
            Assert.True(Engine.RunUntil(() => GameManager.instance && GameManager.instance != first, 120));
            Assert.Equal(GameManager.StartupSceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        // The on-screen toggle opens the layover (and is hidden while it is open); the panel buttons open
        // the favourites (listing a favourite saved earlier), the command sets (none loaded yet) and the bundle viewer
        // (no bundle picked in the bundle explorer, also after its Textures header button); the panels' close button closes
        // them.
        [Fact]
        public void TheOnScreenToggleOpensTheLayoverAndItsPanels()
        {
            // Written before StartGame so the favourites panel lists it when the layover is built.
            var saved = DebugCommandSet.LoadOrCreate("favorites", false);
            saved.Add("ListCommands");
            saved.SaveToDefaultDirectory("favorites");
            SceneContent.StartGame();
            Assert.True(Engine.RunUntil(() => DebugManager.instance && DebugManager.instance.isInitialized, 600));
            // One more frame after initialization before the layover's toggle is looked up.
            Engine.Step();
            var layover = DebugLayover.instance;
            var toggle = layover.GetComponentInChildren<DebugToggleButtonController>();
            SceneBuilding.Click(toggle.GetComponent<Button>());
            Assert.True(layover.IsOpen);
            Assert.False(toggle.gameObject.activeInHierarchy);

            var panels = layover.Navigation.Panels;
            // Opens a panel and checks that it is shown. It returns each element's text: a message
            // gives its Message label, any other element gives its DisplayName.
            string[] Open(string panel)
            {
                SceneBuilding.Click(panels.transform.Find("PanelButtons/" + panel).GetComponent<Button>());
                var shown = panels.transform.Find("PanelContainer/" + panel);
                Assert.True(shown.gameObject.activeInHierarchy);
                return shown.GetComponentsInChildren<DebugLayoverUiElement>().Select(e => e is DebugMessage m ? m.transform.Find("Message").GetComponent<TMPro.TMP_Text>().text : e.DisplayName).ToArray();
            }
            Assert.Equal(new[] { "ListCommands" }, Open("Favorites"));
            Assert.Empty(Open("CommandSets"));
            Assert.Equal(new[] { "No bundle was selected from Asset Bundle Explorer." }, Open("BundleViewer"));
            // Single requires exactly one utility button named Textures.
            SceneBuilding.Click(panels.transform.Find("PanelUtils").GetComponentsInChildren<DebugUtilityButton>().Single(b => b.DisplayName == "Textures").GetComponentInChildren<Button>());
            Assert.Equal(new[] { "No bundle was selected from Asset Bundle Explorer." }, Open("BundleViewer"));
            // Although three panels were opened in turn, only the last stays active.
            Assert.Single(panels.AllActive);
            SceneBuilding.Click(panels.transform.Find("PanelContainer/Close").GetComponent<Button>());
            // The close button deactivates the container itself, not only the panel inside it.
            Assert.False(panels.transform.Find("PanelContainer").gameObject.activeSelf);
        }

        /// <summary>
        /// Add puts each command at the front, so the adds give PrintHierarchy, Set, ListCommands.
        /// Moving ListCommands to the front then gives the order asserted after the reload.
        /// Removing an absent name changes nothing.
        /// </summary>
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

            // The set is listed by its name, and it is the only one in the directory.
            Assert.Equal(new[] { "Favourites" }, DebugCommandSet.GetFilenamesInDefaultSaveDirectory());
            var loaded = DebugCommandSet.LoadOrCreate("Favourites", true);
            Assert.Equal("Favourites", loaded.Name);
            Assert.Equal(new[] { "ListCommands", "PrintHierarchy", "Set prefsMatchTimer -1" }, loaded.Commands);
            Assert.True(loaded.IsCommandRegistered("PrintHierarchy"));
        }

        /// <summary>
        /// Serves only as reflection input for the generator. The range attribute and the two
        /// defaults vary what the generator writes for each parameter.
        /// </summary>
        private static MethodBase Heal(string target, [CommandDefinitionFileGenerator.ParamRange(1, 5)] float amount, bool log = false, int times = 1) => null;

        [Fact]
        public void StubGeneratorDeclaresOneParamDefinitionPerParameter()
        {
            // Heal is private and static, so both binding flags are needed to find it.
            string stub = CommandDefinitionFileGenerator.ConvertMethodToCommandDefinitionClass(typeof(DebugTests).GetMethod(nameof(Heal), BindingFlags.NonPublic | BindingFlags.Static));
            // Trimming '\r' lets the assertions hold with either line ending.
            var lines = stub.Split('\n').Select(l => l.TrimEnd('\r')).ToList();

            Assert.Equal("public class HealCommand : DebugCommandDefinition", lines[0]);
            Assert.Contains("    public static string CommandName = \"Heal\";", lines);
            Assert.Contains("    public static ParamDefinition targetParam = new ParamDefinition(\"target\", new ParamDefinition.Constraints(typeof(string), true));", lines);
            // The ranged float carries its range as Vector2(1, 5). The spacing inside each
            // Constraints call differs by type and is matched exactly.
            Assert.Contains("    public static ParamDefinition amountParam = new ParamDefinition(\"amount\", new ParamDefinition.Constraints(typeof(float),  new Vector2(1, 5), false, true));", lines);
            Assert.Contains("    public static ParamDefinition logParam = new ParamDefinition(\"log\", new ParamDefinition.Constraints(typeof(bool),   false));", lines);
            // target, which has no default, gets true; log and times, which have defaults, get
            // false. The int also refers to a timesOptions member.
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
            // The delegate reads echo's own Parameters, so the variable is declared first and
            // assigned afterwards. Each run records the parameter names joined by '|'.
            echo = new DelegatedDebugCommand("", "Echo", () => { given.Add(string.Join("|", echo.Parameters.Select(p => p.Name))); return DebugCommandDefinition.ResultCode.SUCCESS; }, new[] { text, count });
            Assert.True(registry.RegisterCommand(echo));
            // Refused as a duplicate because names are compared without regard to case.
            Assert.False(registry.RegisterCommand(new DelegatedDebugCommand("", "ECHO", () => DebugCommandDefinition.ResultCode.FAILURE_EXCEPTION)));
            Assert.True(registry.RegisterCommand(new DelegatedDebugCommand("", "Boom", () => throw new System.InvalidOperationException())));
            // The last argument always returns false, so the command is never usable and running
            // it reports an invalid context.
            Assert.True(registry.RegisterCommand(new DelegatedDebugCommand("", "Locked", () => DebugCommandDefinition.ResultCode.SUCCESS, () => false)));
            Assert.True(registry.RegisterCommand(new DebugConsoleScreen.SetVariableCommand(variables)));

            // Lowercase echo still finds Echo. The quoted words form one token, and Count=two
            // binds by name to a dropdown value.
            Assert.Equal(DebugCommandDefinition.ResultCode.SUCCESS, runner.ParseAndRunCommandFromCommandLine("echo \"two words\" Count=two"));
            // A value outside the dropdown gives "requirements not met". On the next lines, an
            // unlisted positional value gives "not parseable" and a third argument gives
            // "requirements not met".
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET, runner.ParseAndRunCommandFromCommandLine("Echo Count=1"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_PARAM_NOT_PARSEABLE, runner.ParseAndRunCommandFromCommandLine("Echo hi three"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET, runner.ParseAndRunCommandFromCommandLine("Echo a 1 extra"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND, runner.ParseAndRunCommandFromCommandLine("Nope"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_EXCEPTION, runner.RunCommandByName("Boom"));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_INVALID_CONTEXT, runner.RunCommandByName("Locked"));
            Assert.False(runner.IsCommandUsable("Locked"));
            // Only the first Echo reached the delegate; the failures stopped before it ran.
            Assert.Single(given);
            Assert.Equal("Locked", runner.CommandHistory[0]);
            // History stores the registered name Echo, not the lowercase echo that was typed.
            Assert.Contains("Echo \"two words\" Count=two", runner.CommandHistory);

            string submitted = null;
            // Registered under playerName. The callback receives submitted values and the getter
            // supplies the initial Ash.
            var name = new DebugTextField.SetupParams("Name", "playerName", DataScope.Global, v => submitted = v, () => "Ash");
            Assert.True(variables.RegisterVariable(name));
            // A second variable with the same key is refused, and the first is kept.
            Assert.False(variables.RegisterVariable(new DebugTextField.SetupParams("Other", "playerName", DataScope.Global, null, () => "Gary")));
            Assert.Equal(DebugCommandDefinition.ResultCode.SUCCESS, runner.ParseAndRunCommandFromCommandLine("Set playerName \"Red Cap\""));
            Assert.Equal(DebugCommandDefinition.ResultCode.FAILURE_INVALID_CONTEXT, runner.ParseAndRunCommandFromCommandLine("Set unknown 1"));
            Assert.Equal("Red Cap", variables.GetVariable("playerName").Value);
            // Set both stores the value and passes it to the submit callback.
            Assert.Equal("Red Cap", submitted);
            Assert.Null(variables.GetVariable("unknown"));
        }
    }
}

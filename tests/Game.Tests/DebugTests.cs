#define ENABLE_DEBUG
using System.Linq;
using System.Reflection;
using Xunit;

namespace Game.Tests
{
    // Job 67: the debug console's command-set files and the command stub generator. DebugLayover and the command
    // registry are not in the build yet. (ENABLE_DEBUG as in the game's debug build: the save call is conditional.)
    public class DebugTests : EngineTest
    {
        [Fact(Skip = "stand-in fault: JsonUtility.FromJson (stubs/UnityEngine/JsonUtility.cs:23) needs a parameterless constructor; DebugCommandSet has none")]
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
    }
}

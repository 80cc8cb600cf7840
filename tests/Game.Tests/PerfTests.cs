using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LANNOLIX.Rainier.Client3rdParty.Core;
using LANNOLIX.Tests.Perf;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // The perf scene runner and cross-scene load-time metrics.
    public class PerfTests : EngineTest
    {

        [Fact]
        public void PerfLoaderInitializesManagersThenRunsEachSceneInTurn()
        {
            // The prefab is kept inactive; the loader must place an initialized copy under itself
            // before the first scene.
            var managerPrefab = new GameObject("CommandLineOptionsProvider");
            managerPrefab.SetActive(false);
            managerPrefab.AddComponent<CommandLineOptionsProvider>();
            var shown = new List<string>();
            // The scenes' content: one example perf test each, showing its message.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                var test = new GameObject("PerfTest").AddComponent<ExamplePerfTest>();
                var text = test.gameObject.AddComponent<TextMeshProUGUI>();
                Set(test, "_myText", text);
                // PerfB's empty message falls back to "Hello World", as asserted below.
                Set(test, "_myMessage", scene.name == "PerfB" ? "" : "Testing " + scene.name);
                Set(test, "_secondsToWait", 0.5f);
                shown.Add(scene.name);
            };
            var loader = new GameObject("PerfMainLoader").AddComponent<PerfMainLoader>();
            Set(loader, "scenes", new List<string> { "PerfA", "PerfB" });
            Set(loader, "_managerPrefabs", new[] { managerPrefab });

            // Ten frames are enough to initialize the managers and load PerfA.
            Engine.RunFrames(10);
            Assert.True(loader.GetComponentInChildren<CommandLineOptionsProvider>(true).isInitialized);
            Assert.Equal("PerfA", SceneManager.GetActiveScene().name);
            Assert.Equal("Testing PerfA", Object.FindObjectOfType<TextMeshProUGUI>().text);

            Engine.RunFrames(60 * 4);
            Assert.Equal("PerfB", SceneManager.GetActiveScene().name);
            Assert.Equal("Hello World", Object.FindObjectOfType<TextMeshProUGUI>().text);
            Engine.RunFrames(60 * 4);
            // Each scene is loaded exactly once, in list order, with no return to PerfA.
            Assert.Equal(new[] { "PerfA", "PerfB" }, shown);
        }

        [Fact]
        public void LoadTimeMetricWritesTheTimeFromRequestToLoadOfTheFirstScene()
        {
            var task = ScriptableObject.CreateInstance<GameMetricsTaskStartTime>();
            Set(task, "_testName", "boot");
            var comparison = typeof(GameMetricsTaskStartTime).GetNestedType("ComparisonType");
            // Builds a ComparisonType from a scene name, a load event and case-insensitive
            // containment.
            object Compare(string scene, GameMetricsTaskStartTime.LoadEvent loadEvent)
            {
                object c = System.Activator.CreateInstance(comparison);
                comparison.GetField("sceneName").SetValue(c, scene);
                comparison.GetField("loadEvent").SetValue(c, loadEvent);
                comparison.GetField("matchType").SetValue(c, GameMetricsTaskStartTime.MatchType.ContainsCaseInsensitive);
                return c;
            }
            // Timing starts at the request of a scene containing "INIT" and stops once one
            // containing "initialize" has loaded.
            Set(task, "_startTimerOn", Compare("INIT", GameMetricsTaskStartTime.LoadEvent.Request));
            Set(task, "_stopTimerOn", Compare("initialize", GameMetricsTaskStartTime.LoadEvent.Loaded));
            var go = new GameObject("MainGameMetrics");
            // Inactive until its task list is set, so the metrics start with the task in place.
            go.SetActive(false);
            Set(go.AddComponent<MainGameMetrics>(), "_metricsTasks", new List<GameMetricsTaskBase> { task });
            go.SetActive(true);

            Engine.RunFrames(5);

            // The report is named after _testName: "boot" gives boot_metrics.txt in
            // persistentDataPath.
            string report = File.ReadAllText(Path.Combine(Application.persistentDataPath, "boot_metrics.txt"));
            Assert.StartsWith("L : Completed Load from scene request INIT to scene load initialize : ", report);
            Assert.NotNull(MainGameMetrics.Instance.framesPerSecond);
        }
    }
}

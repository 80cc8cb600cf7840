/*
 * Defines scene-event metrics tasks that collect prefixed log lines in a text buffer and write
 * them to a file, plus one task that times the span between two configured scene events. Each
 * scene callback calls TryStartTest or TryStopTest for whichever trigger uses that event. A start
 * match restarts a stopwatch once per Initialize. A later stop match, counted only while the
 * stopwatch runs, logs the elapsed milliseconds and then prints and saves the whole buffer.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LANNOLIX.SceneManagement;
using LANNOLIX.Tests.Perf;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class GameMetricsTaskBase : ScriptableObject
{
    [SerializeField]
    protected string _testName;

    protected StringBuilder _log = new StringBuilder();

    public abstract IEnumerator Initialize();

    public abstract void OnSceneLoadRequested(string sceneName);
    public abstract void OnSceneLoaded(Scene scene);
    public abstract void OnSceneUnloaded(Scene scene);
    public abstract void OnActiveSceneChanged(Scene fromScene, Scene toScene);

    /// <summary>
    /// Each helper appends one line with a one-letter prefix; L("x") adds "L : x".
    /// </summary>
    protected void L(string message)
    {
        _log.Append("L : ").Append(message).Append('\n');
    }

    protected void W(string message)
    {
        _log.Append("W : ").Append(message).Append('\n');
    }

    protected void E(string message)
    {
        _log.Append("E : ").Append(message).Append('\n');
    }

    /// <summary>
    /// The buffer is never cleared here, so each report holds every line added since this instance
    /// was created.
    /// </summary>
    protected string Report()
    {
        return _log.ToString();
    }

    protected void WriteFile(string fileContents)
    {
        // Overwrites one file per test name under the persistent data path, e.g.
        // "Boot_metrics.txt" for a test named "Boot".
        string path = Application.persistentDataPath + "/" + _testName + "_metrics.txt";
        File.WriteAllText(path, fileContents);
    }
}

[CreateAssetMenu(fileName = "GameMetricsStartTime", menuName = "SES/Perf Test/Start Time/Scene Load")]
public class GameMetricsTaskStartTime : GameMetricsTaskBase
{
    [SerializeField]
    private ComparisonType _startTimerOn;

    [SerializeField]
    private ComparisonType _stopTimerOn;

    private bool _hasBeenAttempted;

    private System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

    [System.Serializable]
    public enum LoadEvent
    {
        Request,
        Loaded,
        Unloaded,
        ActiveChanged
    }

    [System.Serializable]
    public enum MatchType
    {
        Equals,
        ContainsCaseInsensitive
    }

    [System.Serializable]
    public struct ComparisonType
    {
        public string sceneName;
        public LoadEvent loadEvent;
        public MatchType matchType;
    }

    public override IEnumerator Initialize()
    {
        // Removing before adding keeps a repeated Initialize from subscribing the handler twice,
        // which would record each error twice.
        Application.logMessageReceived -= HandleLog;
        Application.logMessageReceived += HandleLog;

        // Clearing the flag lets the start trigger fire once more after each Initialize.
        _hasBeenAttempted = false;

        yield break;
    }

    private void HandleLog(string condition, string stacktrace, UnityEngine.LogType type)
    {
        // Only errors and exceptions are recorded; other log types are ignored.
        if (type == UnityEngine.LogType.Exception || type == UnityEngine.LogType.Error)
        {
            E(type + " : " + condition + "\n" + stacktrace);
        }
    }

    private bool TryStartTest(string sceneName)
    {
        bool result = false;

        if (_hasBeenAttempted == false)
        {
            switch (_startTimerOn.matchType)
            {
                case MatchType.Equals:
                    result = sceneName == _startTimerOn.sceneName;
                    break;

                // Both sides are lowercased, so a configured "Battle" matches a scene named
                // "pvp_battle_01".
                case MatchType.ContainsCaseInsensitive:
                    result = sceneName.ToLower().Contains(_startTimerOn.sceneName.ToLower());
                    break;
            }

            if (result)
            {
                // The stopwatch is reset on start, so a second run after a new Initialize times
                // only its own span.
                _stopwatch.Restart();
                _hasBeenAttempted = true;
            }
        }

        return result;
    }

    private bool TryStopTest(string sceneName)
    {
        bool result = false;

        // A stop match counts only while the stopwatch runs, so a stop event before the start is
        // ignored, and so are stop events after the first one.
        if (_stopwatch.IsRunning)
        {
            switch (_stopTimerOn.matchType)
            {
                case MatchType.Equals:
                    result = sceneName == _stopTimerOn.sceneName;
                    break;

                case MatchType.ContainsCaseInsensitive:
                    result = sceneName.ToLower().Contains(_stopTimerOn.sceneName.ToLower());
                    break;
            }

            if (result)
            {
                // The elapsed time is read before stopping; the report includes this line and
                // every earlier buffered line.
                L("Completed Load from scene request " + _startTimerOn.sceneName + " to scene load " + _stopTimerOn.sceneName + " : " + _stopwatch.ElapsedMilliseconds);
                _stopwatch.Stop();
                string report = Report();
                Debug.Log(report);
                WriteFile(report);
            }
        }

        return result;
    }

    public override void OnSceneLoadRequested(string sceneName)
    {
        // Start is checked before stop, so with both triggers on Request and one name matching
        // both, a single call starts and then immediately stops the timer.
        if (_startTimerOn.loadEvent == LoadEvent.Request)
        {
            TryStartTest(sceneName);
        }

        if (_stopTimerOn.loadEvent == LoadEvent.Request)
        {
            TryStopTest(sceneName);
        }
    }

    public override void OnSceneLoaded(Scene scene)
    {
        if (_startTimerOn.loadEvent == LoadEvent.Loaded)
        {
            TryStartTest(scene.name);
        }

        if (_stopTimerOn.loadEvent == LoadEvent.Loaded)
        {
            TryStopTest(scene.name);
        }
    }

    public override void OnSceneUnloaded(Scene scene)
    {
        if (_startTimerOn.loadEvent == LoadEvent.Unloaded)
        {
            TryStartTest(scene.name);
        }

        if (_stopTimerOn.loadEvent == LoadEvent.Unloaded)
        {
            TryStopTest(scene.name);
        }
    }

    public override void OnActiveSceneChanged(Scene fromScene, Scene toScene)
    {

    }
}

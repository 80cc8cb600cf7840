/*
 * Start installs the log handler and starts LoadManagers. LoadManagers takes the dependency order
 * from GetManagersInLoadOrder, then runs each manager's InitializeManager while polling a done
 * flag and the shared errorCode. errorCode is set by ReportError, which can be reached from a
 * timeout, a manager's hasError, or an outside HasLoadError call. Once set, it stops the loop
 * before the main menu loads, and later errors are ignored. On success the main menu scene is
 * picked by screen orientation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using _Rainier.Scripts.Managers.StartUp;
using _Rainier.Scripts.MessageBus;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Runs the start-up: enables and initializes the managers under it one at a time, each after the
/// managers it depends on (a manager waits disabled until its turn), shows the progress and any
/// error on the startup screen, then loads the main menu.
/// </summary>
public class GameManager : ManagerSingleton<GameManager>
{
    public const string StartupSceneName = "initialize";
    public const string RestartSceneName = "Restart";

    [SerializeField] public StartupScreenText startupScreenText;
    /// <summary>
    /// Measured in unscaled time, so time scale does not stretch it. Managers with IgnoreTimeout
    /// are exempt.
    /// </summary>
    [SerializeField] private float managerTimeoutSeconds = 60f;

    public readonly PubSubMessageBus<string, SimpleMessageContext> simpleMessageBus = new PubSubMessageBus<string, SimpleMessageContext>();
    public readonly Stopwatch loginTime = new Stopwatch();

    public bool initializedManagers { get; private set; }
    public bool finishedLoading { get; private set; }
    /// <summary>
    /// Null while start-up is healthy. The first error sets it, and nothing here clears it.
    /// </summary>
    public string errorCode { get; private set; }

    /// <summary>
    /// Set once on quit and never reset.
    /// </summary>
    public static bool ApplicationQuitting { get; private set; }

    private RainierLogHandler _logHandler;

    private void Start()
    {
        _logHandler = new RainierLogHandler();
        Debug.unityLogger.logHandler = _logHandler;
        StartCoroutine(LoadManagers());
    }

    protected override void OnDestroy()
    {
        // Resets only if our handler is still the active one, so a handler installed afterwards is
        // left in place.
        if (_logHandler != null && Debug.unityLogger.logHandler == _logHandler)
        {
            _logHandler.ResetLogHandler();
        }
        base.OnDestroy();
    }

    private void OnApplicationQuit()
    {
        ApplicationQuitting = true;
    }

    /// <summary>
    /// The managers under this object, each placed after every manager it depends on; among the
    /// managers that are ready, the one that comes first in the scene goes first. A dependency that
    /// isn't among them is not waited for.
    /// </summary>
    public List<ManagerBase> GetManagersInLoadOrder()
    {
        var pending = new List<ManagerBase>();
        // Inactive children are included because managers wait disabled. This object is skipped
        // since it is a ManagerBase too.
        foreach (var manager in GetComponentsInChildren<ManagerBase>(true))
        {
            if (manager != this) pending.Add(manager);
        }

        var ordered = new List<ManagerBase>();
        while (pending.Count > 0)
        {
            // The first pending manager whose dependency types match no other pending manager.
            // IsInstanceOfType means a dependency on a base type waits for every pending subclass.
            // Example: scene order [A, B] with A depending on B gives B, then A.
            var ready = pending.Find(manager => (manager.Dependencies ?? new List<Type>()).TrueForAll(dependency =>
                !pending.Exists(other => other != manager && dependency.IsInstanceOfType(other))));
            // No manager is ready only when the remaining dependencies form a cycle. A manager's
            // own type is excluded by the other != manager check.
            if (ready == null)
                throw new InvalidOperationException("Manager dependency cycle among " + string.Join(", ", pending.ConvertAll(m => m.GetType().Name)));
            pending.Remove(ready);
            ordered.Add(ready);
        }
        return ordered;
    }

    private IEnumerator LoadManagers()
    {
        var managers = GetManagersInLoadOrder();
        startupScreenText.SetTotalSteps(managers.Count);

        for (int step = 0; step < managers.Count; step++)
        {
            var manager = managers[step];
            startupScreenText.UpdateLoadString(step);
            startupScreenText.CONDITIONAL_AppendManagerNameToLoadString(new List<Tuple<int, ManagerBase>> { Tuple.Create(step, manager) });
            Debug.Log($"GameManager: initializing {manager.GetType().Name} ({step + 1}/{managers.Count})");

            bool done = false;
            // Enabled here because it waited disabled until its turn.
            manager.enabled = true;
            // The wrapper flips done only after InitializeManager has finished, including its
            // nested Initialize.
            StartCoroutine(RunInitialize(manager, () => done = true));
            float started = Time.unscaledTime;
            while (!done && errorCode == null)
            {
                if (!manager.IgnoreTimeout && Time.unscaledTime - started > managerTimeoutSeconds)
                {
                    // Reports a retryable code of "timeout_" plus the type name. The initialize
                    // coroutine keeps running.
                    ReportError("timeout_" + manager.GetType().Name, "", ManagerBase.BehaviorOnError.RETRY, "");
                    break;
                }
                yield return null;
            }

            // Covers a timeout or a HasLoadError raised during the wait.
            if (errorCode != null) yield break;
            // The manager's own behaviorOnError decides whether the popup offers retry or quit.
            if (manager.hasError)
            {
                ReportError(manager.GetType().Name, manager.errorString, manager.behaviorOnError, manager.errorHeader);
                yield break;
            }
        }

        initializedManagers = true;
        finishedLoading = true;
        startupScreenText.UpdateLoadString(managers.Count, true);
        Debug.Log("GameManager: all managers initialized, loading " + GetMainMenuSceneName());
        SceneManager.LoadScene(GetMainMenuSceneName());
    }

    private static IEnumerator RunInitialize(ManagerBase manager, Action onDone)
    {
        yield return manager.InitializeManager();
        onDone();
    }

    private void ReportError(string code, string message, ManagerBase.BehaviorOnError behaviorOnError, string headerLocId)
    {
        errorCode = code;
        Debug.LogWarning($"GameManager: start-up stopped, error {code} {message}");
        startupScreenText.ShowErrorPopup(code, message, behaviorOnError, LANNOLIX.Localization.LocalizationManager.Instance.GetCurrentLanguage(), headerLocId);
    }

    /// <summary>An exception logged while loading stops the start-up with a retry prompt.</summary>
    public void HasLoadError(string error)
    {
        // Only the first error reaches the popup, and none does after loading finished.
        if (finishedLoading || errorCode != null) return;
        ReportError(error, "", ManagerBase.BehaviorOnError.RETRY, "");
    }

    /// <summary>Loads the restart scene, which clears every object and loads the start-up scene again.</summary>
    public void RestartProject()
    {
        Debug.Log("GameManager: restarting");
        SceneManager.LoadScene(RestartSceneName);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public static bool IsLandscapeAspectRatio()
    {
        return Screen.width > Screen.height;
    }

    public bool Is43AspectRatio()
    {
        // Allows 0.01 of slack on the ratio, so 1024x768 gives 1.3333 and passes.
        return Mathf.Abs((float)Screen.width / Screen.height - 4f / 3f) < 0.01f;
    }

    public bool Is34AspectRatio()
    {
        return Mathf.Abs((float)Screen.width / Screen.height - 3f / 4f) < 0.01f;
    }

    public static string GetFallbackMainMenuSceneName()
    {
        // A square screen counts as portrait.
        return IsLandscapeAspectRatio() ? "MainMenu_3_Landscape" : "MainMenu_3";
    }

    public string GetMainMenuSceneName()
    {
        return GetFallbackMainMenuSceneName();
    }
}

/*
 * Runs as a single persistent object that owns a frames-per-second component and a list of metrics
 * tasks, forwarding scene-manager events to each task in list order. Start initializes the tasks
 * in turn, then registers the four callbacks, then loads the first scene. Because of this order,
 * the first scene's events already reach initialized tasks.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.SceneManagement;
using LANNOLIX.Tests.Perf;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainGameMetrics : MonoBehaviour
{
    private static MainGameMetrics _instance;
    public static MainGameMetrics Instance { get { return _instance; } }

    [SerializeField]
    private string firstScene = "initialize";

    private FramesPerSecond _framesPerSecond;

    public FramesPerSecond framesPerSecond { get { return _framesPerSecond; } }

    [SerializeField]
    private List<GameMetricsTaskBase> _metricsTasks;

    void Awake()
    {
        // The first instance claims the static slot and survives scene loads; any later copy
        // destroys its whole game object, not just this component.
        if (!_instance)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            _framesPerSecond = gameObject.AddComponent<FramesPerSecond>();
            _framesPerSecond.SetUpdateRateAndRestart(0.06f);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    IEnumerator Start()
    {
        foreach (var metricsTask in _metricsTasks)
        {
            yield return metricsTask.Initialize();
        }
        // Registration comes only after every task's Initialize has finished, so no task sees
        // events before it is set up.
        SceneLoad.Instance.AddOnSceneLoad(OnSceneLoaded);
        SceneLoad.Instance.AddOnSceneUnload(OnSceneUnloaded);
        SceneLoad.Instance.AddOnActiveSceneChanged(OnActiveSceneChanged);
        SceneLoad.Instance.AddOnRequestedSceneLoad(OnRequestedSceneLoad);
        yield return SceneLoad.Instance.LoadSceneAsync(firstScene);
    }

    private void OnRequestedSceneLoad(string sceneName)
    {
        // The color tag is Unity rich text, which tints these lines in the console.
        Debug.Log("<color=cyan>LoadSceneAsync: " + sceneName + "</color>");

        foreach (var metricsTask in _metricsTasks)
        {
            metricsTask.OnSceneLoadRequested(sceneName);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        Debug.Log("<color=cyan>SceneLoaded: " + scene.name + " " + loadSceneMode + "</color>");

        foreach (var metricsTask in _metricsTasks)
        {
            metricsTask.OnSceneLoaded(scene);
        }
    }

    private void OnSceneUnloaded(Scene scene)
    {
        Debug.Log("<color=cyan>SceneUnloaded: " + scene.name + "</color>");

        foreach (var metricsTask in _metricsTasks)
        {
            metricsTask.OnSceneUnloaded(scene);
        }
    }

    private void OnActiveSceneChanged(Scene fromScene, Scene toScene)
    {
        Debug.Log("<color=cyan>OnActiveSceneChanged: " + fromScene.name + " -> " + toScene.name + "</color>");

        foreach (var metricsTask in _metricsTasks)
        {
            metricsTask.OnActiveSceneChanged(fromScene, toScene);
        }
    }
}

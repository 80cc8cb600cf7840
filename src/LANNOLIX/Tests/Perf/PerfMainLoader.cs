/*
 * Drives a performance run. It persists across scene loads, instantiates each manager prefab under
 * itself and waits for each ManagerBase's InitializeManager in turn, then loads the listed scenes
 * one at a time. After each load it finds the test scene component, points that component's
 * onComplete back at itself and calls Execute. Each test's completion then triggers the next load,
 * until the list runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LANNOLIX.Tests.Perf
{
    public class PerfMainLoader : MonoBehaviour
    {
        [SerializeField]
        private List<string> scenes;

        private int _sceneIndex;

        [SerializeField]
        private GameObject[] _managerPrefabs;

        private bool _isInitialized = false;

        // Start is called before the first frame update
        void Start()
        {
            // Default single-mode scene loads unload the current scene, so without this the loader
            // would be destroyed by its first load.
            DontDestroyOnLoad(this.gameObject);
            StartCoroutine(Initialize());
        }

        private IEnumerator Initialize()
        {
            foreach (var managerPrefab in _managerPrefabs)
            {
                var newManager = Instantiate(managerPrefab, transform);
                var manager = newManager.GetComponent<ManagerBase>();
                if (manager)
                {
                    Debug.Log($"{manager}.Initialize()");
                    yield return manager.InitializeManager();
                    Debug.Log($"{manager} initialized");
                }
            }

            StartCoroutine(LaunchNextScene());
        }

        private IEnumerator LaunchNextScene()
        {
            if (scenes.Count > _sceneIndex)
            {
                SceneManager.LoadSceneAsync(scenes[_sceneIndex]).completed += (operation) =>
                {
                    // The index advances only once the load has finished.
                    _sceneIndex++;

                    var testScene = FindObjectOfType<AbstractPerfTestScene>();
                    testScene.onComplete = OnSceneComplete;
                    testScene.Execute();
                };

            }
            else
            {
                Debug.Log($"No More Scenes To Launch");
            }
            yield break;
        }

        private void OnSceneComplete(AbstractPerfTestScene completedScene)
        {
            StartCoroutine(LaunchNextScene());
        }
    }
}

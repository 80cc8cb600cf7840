/*
 * Tears down the running scene state and reloads a chosen scene. On start it destroys every
 * GameObject except itself and a fixed list of named objects, waits one frame, and sweeps again.
 * It then resets the consent flag and loads RestartToScene.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

public class RestartProject : MonoBehaviour
{
    [SerializeField]
    private string RestartToScene;

    /// <summary>
    /// Matched by exact GameObject name; objects with these names survive the restart.
    /// </summary>
    readonly List<string> _objectsToIgnore = new List<string>
    {
        "[DOTween]",
        "MacWebPlugin",
        "WindowsWebPlugin",
        "AndroidWebPlugin",
        "iOSWebPlugin",
        "UniWebViewAndroidStaticListener",
        "Dispatcher",
        "NetworkRefreshTimer"
    };

    IEnumerator Start()
    {
        foreach(var pooledObject in FindObjectsOfType<GameObject>())
        {
            if(pooledObject != this.gameObject && !_objectsToIgnore.Contains(pooledObject.name)) Destroy(pooledObject);
        }

        // Destroy is deferred to the end of the frame, so waiting one frame lets the first sweep
        // finish before the second catches anything still present.
        yield return null;

        foreach(var pooledObject in FindObjectsOfType<GameObject>())
        {
            if(pooledObject != this.gameObject && !_objectsToIgnore.Contains(pooledObject.name)) Destroy(pooledObject);
        }

        ConsentFlow.consentDone = false;
        SceneManager.LoadScene(RestartToScene);
    }
}

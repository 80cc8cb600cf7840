// Replacement for the AltUnity Tester runtime: the runner the driver commands report through.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AltUnityRunner : MonoBehaviour
{
    public static AltUnityRunner _altUnityRunner;
    public static readonly AltResponseQueue _responseQueue = new AltResponseQueue();

    public bool debugOn = true;
    public string requestSeparatorString = ";";
    public string errorNotFoundMessage = "error:notFound";
    public string errorPropertyNotFoundMessage = "error:propertyNotFound";
    public string errorComponentNotFoundMessage = "error:componentNotFound";
    public string errorCouldNotPerformOperationMessage = "error:couldNotPerformOperation";
    public string errorCouldNotParseJsonString = "error:couldNotParseJsonString";
    public string errorIncorrectNumberOfParameters = "error:incorrectNumberOfParameters";
    public string errorFailedToParseArguments = "error:failedToParseMethodArguments";
    public string errorNullRefferenceMessage = "error:nullRefferenceException";
    public string errorUnknownError = "error:unknownError";

    void Awake()
    {
        if (_altUnityRunner != null && _altUnityRunner != this)
        {
            Destroy(this);
            return;
        }
        _altUnityRunner = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update() => _responseQueue.Cycle();

    void OnDestroy()
    {
        if (_altUnityRunner == this) _altUnityRunner = null;
    }

    public void LogMessage(string message)
    {
        if (debugOn) Debug.Log(message);
    }

    public static GameObject GetGameObject(long id)
    {
        foreach (GameObject go in FindObjectsOfType<GameObject>())
            if (go.GetInstanceID() == id) return go;
        return null;
    }

    public AltUnityObject GameObjectToAltUnityObject(GameObject go, Camera camera = null)
    {
        Vector3 world = go.transform.position;
        Transform parent = go.transform.parent;
        var components = new List<string>();
        foreach (Component c in go.GetComponents<Component>())
            if (c != null) components.Add(c.GetType().FullName);
        // The screen coordinates x, y, z and mobileY stay zero here, unlike AltUnity, which
        // projects the object's position through the camera.
        return new AltUnityObject(go.name, go.GetInstanceID(), 0, 0, 0, 0, go.GetType().Name, go.activeInHierarchy,
            world.x, world.y, world.z, camera != null ? camera.GetInstanceID() : 0, go.transform.GetInstanceID(),
            parent != null ? parent.gameObject.GetInstanceID() : 0, string.Join(",", components));
    }

    /// <summary>
    /// Ignores the object, colour and width and draws no highlight, only waiting one frame before
    /// the screenshot, whereas AltUnity highlights the object first.
    /// </summary>
    public IEnumerator HighLightSelectedObjectCorutine(GameObject gameObject, Color color, float width, Vector2 size, AltClientSocketHandler handler)
    {
        yield return null;
        new AltUnityGetScreenshotCommand(size, handler).Execute();
    }
}

public class AltResponseQueue
{
    readonly Queue<Action> queue = new Queue<Action>();

    public void ScheduleResponse(Action action)
    {
        lock (queue) queue.Enqueue(action);
    }

    public void Cycle()
    {
        while (true)
        {
            Action next;
            lock (queue)
            {
                if (queue.Count == 0) return;
                next = queue.Dequeue();
            }
            next();
        }
    }
}

/*
 * Runs actions queued from any thread on the main thread during Update, first in, first out. A
 * lock on the static queue keeps Enqueue calls from worker threads apart from the draining loop.
 * Instance may create a GameObject, which Unity allows only on the main thread. Awake removes any
 * second copy of the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread (server callbacks) on the main thread, in Update, in the
/// order they were queued. Lives on a kept-alive "Dispatcher" object.
/// </summary>
public class UnityMainThreadDispatcher : MonoBehaviour
{
    /// <summary>
    /// Static, so actions queued before any component exists stay queued until one updates.
    /// </summary>
    private static readonly Queue<Action> _queue = new Queue<Action>();
    private static UnityMainThreadDispatcher _instance;

    public static bool Exists()
    {
        // Uses Unity's bool conversion, which is false when no instance is set or it has been
        // destroyed.
        return _instance;
    }

    public static UnityMainThreadDispatcher Instance()
    {
        if (!_instance)
        {
            var go = new GameObject("Dispatcher");
            _instance = go.AddComponent<UnityMainThreadDispatcher>();
        }
        return _instance;
    }

    public void Enqueue(Action action)
    {
        if (action == null) return;
        lock (_queue)
        {
            _queue.Enqueue(action);
        }
    }

    private void Awake()
    {
        if (_instance && _instance != this)
        {
            // Removes only the duplicate component, not its GameObject; its OnDestroy leaves
            // _instance untouched.
            Destroy(this);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        while (true)
        {
            Action action;
            lock (_queue)
            {
                // Draining continues until the queue is empty, so an action that enqueues another
                // has it run in the same frame.
                if (_queue.Count == 0) return;
                action = _queue.Dequeue();
            }
            try
            {
                // Runs outside the lock so other threads can keep enqueuing, and a thrown
                // exception is only logged.
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private void OnDestroy()
    {
        // Pending actions stay in the static queue.
        if (_instance == this) _instance = null;
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A start-up manager: the GameManager (or a loader such as PerfMainLoader) initializes it through
/// InitializeManager after the managers named in Dependencies. A failed manager sets hasError with
/// an error text and header, and behaviorOnError says whether the player may retry or must quit.
/// </summary>
public class ManagerBase : MonoBehaviour
{
    public enum BehaviorOnError
    {
        RETRY,
        QUIT,
    }

    public BehaviorOnError behaviorOnError = BehaviorOnError.RETRY;

    [NonSerialized] public string managerId;
    [NonSerialized] public bool hasError;
    [NonSerialized] public string errorString;
    [NonSerialized] public string errorHeader;

    public bool isInitialized { get; private set; }

    /// <summary>Managers that must be initialized before this one.</summary>
    public virtual List<Type> Dependencies => new List<Type>();

    /// <summary>True when the loader must not time this manager out (e.g. it waits for the player).</summary>
    public virtual bool IgnoreTimeout => false;

    protected virtual IEnumerator Initialize()
    {
        yield break;
    }

    /// <summary>Work started once Initialize is done; the loader does not wait for it.</summary>
    protected virtual IEnumerator RequiredNonBlockingInitialize()
    {
        yield break;
    }

    /// <summary>Runs Initialize to its end, marks the manager initialized, then starts the non-blocking part.</summary>
    public IEnumerator InitializeManager()
    {
        if (string.IsNullOrEmpty(managerId))
        {
            managerId = GetType().Name;
        }
        hasError = false;
        errorString = null;
        errorHeader = null;
        yield return Initialize();
        isInitialized = true;
        if (!hasError && isActiveAndEnabled)
        {
            StartCoroutine(RequiredNonBlockingInitialize());
        }
    }

    /// <summary>Releases what the manager set up (connections, subscriptions); called when it is destroyed.</summary>
    public virtual void CleanUp()
    {
    }

    protected virtual void Awake()
    {
    }

    protected virtual void OnDestroy()
    {
        if (isInitialized)
        {
            isInitialized = false;
            CleanUp();
        }
    }
}

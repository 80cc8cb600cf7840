using UnityEngine;

/// <summary>
/// A start-up manager with one live instance, reachable through the static instance. The manager's
/// root object is kept across scene loads; the instance is cleared when it is destroyed.
/// </summary>
public class ManagerSingleton<T> : ManagerBase where T : class
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance is Object o && !o)
            {
                _instance = null;
            }
            if (_instance == null && typeof(Component).IsAssignableFrom(typeof(T)))
            {
                // A type that is not itself a ManagerSingleton (a framework manager) is found in the scenes.
                _instance = Object.FindObjectOfType(typeof(T)) as T;
            }
            return _instance;
        }
    }

    public static T Instance => instance;

    protected override void Awake()
    {
        base.Awake();
        if (instance != null && !ReferenceEquals(instance, this))
        {
            Debug.LogWarning($"A second {typeof(T).Name} was created; the first one stays the instance.");
            return;
        }
        _instance = this as T;
        DontDestroyOnLoad(transform.root.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }
}

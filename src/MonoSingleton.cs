using UnityEngine;

/// <summary>
/// A scene-level singleton: the instance is set in Awake (or found in the loaded scenes when asked
/// for before that) and cleared when it is destroyed. It is not kept across scene loads.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    public static T Instance => instance;

    protected virtual void Awake()
    {
        if (!_instance)
        {
            _instance = this as T;
        }
    }

    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }
}

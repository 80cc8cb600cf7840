using System.Collections.Generic;
using UnityEngine;

/// <summary>Category-keyed logging: a category's messages are written only while its key is on (all keys start on).</summary>
public static class LANNOLIXLog
{
    private static readonly HashSet<int> _disabledKeys = new HashSet<int>();

    public static void ToggleKey(int key, bool on)
    {
        if (on) _disabledKeys.Remove(key);
        else _disabledKeys.Add(key);
    }

    public static void Log(string message, int key = 0)
    {
        if (!_disabledKeys.Contains(key)) Debug.Log(message);
    }

    public static void LogWarning(string message, int key = 0)
    {
        if (!_disabledKeys.Contains(key)) Debug.LogWarning(message);
    }

    public static void LogError(string message, int key = 0)
    {
        if (!_disabledKeys.Contains(key)) Debug.LogError(message);
    }
}

using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>Small engine helpers: waiting on tasks from coroutines and reading the clipboard.</summary>
public static class LannoLixUtils
{
    /// <summary>A coroutine step that ends once the task has finished (in any state).</summary>
    public static IEnumerator AsIEnumerator(Task task)
    {
        while (!task.IsCompleted)
        {
            yield return null;
        }
    }

    public static string GetClipboardString()
    {
        return GUIUtility.systemCopyBuffer;
    }
}

public static class LannoLixExtensions
{
    public static void CopyToClipboard(string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }
}

public static class MathLannoLix
{
    /// <summary>Clamps an angle in degrees, taken in (-180, 180], to [min, max].</summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        angle = Mathf.Repeat(angle + 180f, 360f) - 180f;
        return Mathf.Clamp(angle, min, max);
    }
}

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }
}

using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>Small engine helpers: waiting on tasks from coroutines and reading the clipboard.</summary>
public static class LannoLixUtils
{
    /// <summary>A coroutine step that ends once the task has finished (in any state).</summary>
    public static IEnumerator AsIEnumerator(this Task task)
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
    public static void CopyToClipboard(this string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }

    /// <summary>Identity local position, rotation and scale.</summary>
    public static void ClearLocalTransform(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static void SetAlpha(this UnityEngine.UI.Graphic graphic, float alpha)
    {
        Color c = graphic.color;
        c.a = alpha;
        graphic.color = c;
    }

    /// <summary>The index of the first occurrence of value, or -1.</summary>
    public static int IndexOf(this System.Text.StringBuilder sb, char value)
    {
        for (int i = 0; i < sb.Length; i++)
        {
            if (sb[i] == value) return i;
        }
        return -1;
    }

    /// <summary>Puts the object and all its descendants on the layer.</summary>
    public static void SetLayerOnAll(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerOnAll(layer);
        }
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.SetLayerOnAll(layer);
    }

    /// <summary>The world rotation expressed in the transform's local space.</summary>
    public static Quaternion InverseTransformRotation(this Transform transform, Quaternion worldRotation)
    {
        return Quaternion.Inverse(transform.rotation) * worldRotation;
    }

    /// <summary>Shows the whole texture, centred, at the given pixels per unit (no texture clears the sprite).</summary>
    public static void CreateSprite(this SpriteRenderer renderer, Texture2D texture, int pixelsPerUnit)
    {
        renderer.sprite = texture == null ? null : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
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

    public static bool IsNullOrEmpty<T>(this System.Collections.Generic.ICollection<T> c)
    {
        return c == null || c.Count == 0;
    }

    /// <summary>The index of the last character the predicate rejects, or -1 when it accepts them all.</summary>
    public static int FirstIndexFromEndWhereNot(this string s, System.Func<char, bool> predicate)
    {
        for (int i = s.Length - 1; i >= 0; i--)
        {
            if (!predicate(s[i])) return i;
        }
        return -1;
    }

    public static bool IsIndexOutOfBounds(this string s, int index)
    {
        return index < 0 || index >= s.Length;
    }

    /// <summary>The first length characters.</summary>
    public static string SubstringFront(this string s, int length)
    {
        return s.Substring(0, length);
    }

    /// <summary>The characters from start to end, both included.</summary>
    public static string SubstringIndexed(this string s, int start, int end)
    {
        return s.Substring(start, end - start + 1);
    }

    /// <summary>The characters from start to the end of the string.</summary>
    public static string SubstringToEnd(this string s, int start)
    {
        return s.Substring(start);
    }

    /// <summary>The index of the first character the predicate accepts, or -1.</summary>
    public static int FirstIndexWhere(this string s, System.Func<char, bool> predicate)
    {
        for (int i = 0; i < s.Length; i++)
        {
            if (predicate(s[i])) return i;
        }
        return -1;
    }
}

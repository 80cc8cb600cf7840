/*
 * Static uGUI helpers that set a RectTransform's anchors, offsets, pivot and scale to fill its
 * parent or pin it to an edge, plus small utilities for range remapping, interpolation, ordinal
 * suffixes, URL-safe Base64 and sprite texture rects.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIUtility : MonoBehaviour
{
    // Canvas Screen Stuff
    public static float GetMasterCanvasWidth()
    {
        CanvasScaler canvasReference = null;
        return canvasReference.referenceResolution.x;
    }

    public static float GetMasterCanvasHeight()
    {
        CanvasScaler canvasReference = null;
        return canvasReference.referenceResolution.y;
    }

    public static float GetCanvasScreenWidth()
    {
        RectTransform canvasRect = null;
        Debug.Log("CANVAS: " + canvasRect.name);

        return canvasRect.rect.width;
    }

    public static float GetCanvasScreenHeight()
    {
        RectTransform canvasRect = null;
        return canvasRect.rect.height;
    }

    public static float GetRootCanvasWidth(Transform transform)
    {
        RectTransform canvasRect = null;
        return canvasRect.rect.width;
    }

    public static float GetRootCanvasHeight(Transform transform)
    {
        RectTransform canvasRect = null;
        return canvasRect.rect.height;
    }

    // Sizing
    public static void MaxOut(RectTransform rectTransform)
    {
        rectTransform.position = Vector3.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.anchorMin = Vector2.zero;
        // With anchors at 0 and 1, zero offsets make the rect cover its parent exactly.
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.localScale = Vector3.one;

        rectTransform.anchoredPosition = new Vector2(0.5f, 0.5f);
    }

    public static void MaxTop(RectTransform rectTransform)
    {
        rectTransform.position = Vector3.zero;
        // Anchors span the parent's top edge, so the rect takes the full width; with both y
        // anchors at 1 and zero offsets its height is zero until a caller sets it, and the
        // top-center pivot makes that height grow downward.
        rectTransform.anchorMax = new Vector2(1, 1);
        rectTransform.anchorMin = new Vector2(0, 1);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.localScale = Vector3.one;

        rectTransform.pivot = new Vector2(0.5f, 1);
    }

    public static void MaxBottom(RectTransform rectTransform)
    {
        rectTransform.position = Vector3.zero;
        // Mirror of MaxTop on the bottom edge: full width, zero height, bottom-center pivot so a
        // height grows upward.
        rectTransform.anchorMax = new Vector2(1, 0);
        rectTransform.anchorMin = new Vector2(0, 0);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.localScale = Vector3.one;

        rectTransform.pivot = new Vector2(0.5f, 0);
    }

    public static void MaxBottomPadding(RectTransform rectTransform, float padding)
    {
        rectTransform.position = Vector3.zero;
        rectTransform.anchorMax = new Vector2(1, 0);
        rectTransform.anchorMin = new Vector2(0, 0);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.localScale = Vector3.one;

        rectTransform.pivot = new Vector2(0.5f, 0);
        // The width is the canvas screen width less half the padding, so padding 40 makes it 20
        // units narrower.
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetCanvasScreenWidth() - (padding / 2));
    }

    public static void MaxTopLeft(RectTransform rectTransform)
    {
        rectTransform.SetPositionAndRotation(Vector2.zero, Quaternion.identity);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        // Anchors and pivot sit on the parent's top-left corner, so the size call grows the rect
        // rightward from there.
        rectTransform.anchorMin = new Vector2(0, 1);
        rectTransform.anchorMax = new Vector2(0, 1);
        rectTransform.pivot = new Vector2(0, 1);
        rectTransform.localScale = Vector3.one;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetRootCanvasWidth(rectTransform.transform));
    }

    public static void MaxTopCenter(RectTransform rectTransform)
    {
        rectTransform.SetPositionAndRotation(Vector2.zero, Quaternion.identity);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        // Anchored at the top center instead, so the width grows equally to both sides.
        rectTransform.anchorMin = new Vector2(0.5f, 1);
        rectTransform.anchorMax = new Vector2(0.5f, 1);
        rectTransform.pivot = new Vector2(0.5f, 1);
        rectTransform.localScale = Vector3.one;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetRootCanvasWidth(rectTransform.transform));
    }

    public static void CenterSize(RectTransform rectTransform, float width, float height)
    {
        // Anchors come before sizing because SetSizeWithCurrentAnchors sizes against the current
        // anchors; world position is zeroed last.
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.localScale = Vector3.one;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        rectTransform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
    }

    // Insets
    public static void MaxOutInset(RectTransform rectTransform, float inset)
    {
        // MaxOut zeroes the offsets, so the inset must follow it; inset 10 leaves a 10-unit gap on
        // every side.
        MaxOut(rectTransform);
        rectTransform.offsetMin = new Vector2(inset, inset);
        rectTransform.offsetMax = new Vector2(-inset, -inset);
    }


    // Utils
    public static float ChangeRange(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        // Linear remap: 5 in 0..10 to 100..200 gives 5*100/10+100 = 150. Values outside the old
        // range extrapolate, and equal bounds divide by zero, giving infinity or NaN with no
        // exception.
        float slope = (value - oldMin) * (newMax - newMin);
        return (slope / (oldMax - oldMin)) + newMin;
    }

    public static string GetPlacementText(string rank)
    {
        // Reads the text's trailing digits without parsing: "21" gives "21st", "11" and "112" give
        // "11th" and "112th", "0" gives an empty string.
        if (rank.Equals("0"))
        {
            return string.Empty;
        }
        if (rank.EndsWith("1") && !rank.EndsWith("11"))
        {
            return rank + "st";
        }
        if (rank.EndsWith("2") && !rank.EndsWith("12"))
        {
            return rank + "nd";
        }
        if (rank.EndsWith("3") && !rank.EndsWith("13"))
        {
            return rank + "rd";
        }
        return rank + "th";
    }

    private static readonly char[] padding = { '=' };
    public static string ConvertStringToBase64(string value)
    {
        // ASCII bytes to Base64, then '=' padding trimmed and + and / swapped for - and _; "ab"
        // gives "YWI". Non-ASCII characters encode as '?'.
        return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(value)).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
    }

    public static float Interpolate(float a, float b, float t)
    {
        // Unclamped: a 2, b 6, t 0.25 gives 3, and t outside 0..1 extrapolates.
        return a + (b - a) * t;
    }

    public static Rect NativeImage(Sprite sprite)
    {
        // Copies the sprite's texture rect, its pixel area inside the texture it is packed into.
        return new Rect(sprite.textureRect.x, sprite.textureRect.y, sprite.textureRect.width, sprite.textureRect.height);
    }
}

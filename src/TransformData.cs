using UnityEngine;

/// <summary>A saved or target transform pose: position and rotation (local or world), local scale and an optional parent.</summary>
[System.Serializable]
public class TransformData
{
    public Vector3 position = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 scale = Vector3.one;
    public Transform parent;

    public TransformData()
    {
    }

    public TransformData(TransformData copy)
    {
        position = copy.position;
        rotation = copy.rotation;
        scale = copy.scale;
        parent = copy.parent;
    }

    public TransformData(Transform transform, Space space)
    {
        position = space == Space.Self ? transform.localPosition : transform.position;
        rotation = space == Space.Self ? transform.localRotation : transform.rotation;
        scale = transform.localScale;
    }
}

public static class TransformDataExtensions
{
    /// <summary>Applies data to transform in the given space (scale is always local).</summary>
    public static void SetTransform(this Transform transform, TransformData data, Space space)
    {
        if (data.parent && transform.parent != data.parent)
        {
            transform.SetParent(data.parent, false);
        }
        if (space == Space.Self)
        {
            transform.localPosition = data.position;
            transform.localRotation = data.rotation;
        }
        else
        {
            transform.position = data.position;
            transform.rotation = data.rotation;
        }
        transform.localScale = data.scale;
    }
}

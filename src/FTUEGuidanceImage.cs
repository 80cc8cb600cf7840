using System;
using UnityEngine;

/// <summary>Which tutorial pointer image to show, with its placement in portrait and in landscape.</summary>
[Serializable]
public class FTUEGuidanceImage
{
    /// <summary>Named pointer values.</summary>
    public static class FTUEGuidanceImageTypes
    {
        public const GuidanceImage NONE = GuidanceImage.None;
    }

    public GuidanceImage guidanceImage = GuidanceImage.None;
    public FTUEGuidanceImageSettings portraitSettings = new FTUEGuidanceImageSettings();
    public FTUEGuidanceImageSettings landscapeSettings = new FTUEGuidanceImageSettings();
}

/// <summary>Placement of a tutorial pointer: offset, z rotation in degrees, scale, mirror, and the drag arrow to use.</summary>
[Serializable]
public class FTUEGuidanceImageSettings
{
    public Vector2 offset;
    public float rotation;
    public float scale = 1f;
    public bool flip;
    public bool isDrag;
    public FTUEDragDirection dragDirection;
}

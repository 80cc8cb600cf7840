/*
 * Converts named screen anchors such as edges, corners and the center into world points at a given
 * distance in front of the camera. An optional offset is given as a fraction of screen size and
 * added in pixels before conversion.
 */
using UnityEngine;
using LANNOLIX.Coroutines;

public class CameraAnchorPoints
{
    private Camera cam;

    public CameraAnchorPoints(Camera cam)
    {
        this.cam = cam;
    }

    public enum AnchorPoint
    {
        TOP,
        BOTTOM,
        LEFT,
        RIGHT,
        BOTTOM_RIGHT,
        TOP_RIGHT,
        CENTER
    }

    public Vector3 GetPoint(AnchorPoint point, float distanceFromCamera)
    {
        // Same as the offset overload with no offset.
        return GetPoint(point, distanceFromCamera, Vector3.zero);
    }

    public Vector3 GetPoint(AnchorPoint point, float distanceFromCamera, Vector2 normalizedOffset)
    {
        // Example: an offset of (0.1, 0) on a screen 1920 pixels wide adds 192 pixels to x.
        var pixelOffset = new Vector3(normalizedOffset.x * Screen.width, normalizedOffset.y * Screen.height, 0f);
        switch (point)
        {
            case AnchorPoint.CENTER:
                return cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth / 2f, cam.pixelHeight / 2f, distanceFromCamera) + pixelOffset);
            case AnchorPoint.TOP:
                return cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth / 2f, cam.pixelHeight, distanceFromCamera) + pixelOffset);
            case AnchorPoint.BOTTOM:
                return cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth / 2f, 0f, distanceFromCamera) + pixelOffset);
            case AnchorPoint.LEFT:
                return cam.ScreenToWorldPoint(new Vector3(0, cam.pixelHeight / 2f, distanceFromCamera) + pixelOffset);
            case AnchorPoint.RIGHT:
                return cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight / 2f, distanceFromCamera) + pixelOffset);
            case AnchorPoint.BOTTOM_RIGHT:
                return cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, 0f, distanceFromCamera) + pixelOffset);
            case AnchorPoint.TOP_RIGHT:
                return cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, distanceFromCamera) + pixelOffset);
            // Reached only for values outside the enum; returns the camera's position and ignores
            // both distance and offset.
            default:
                return cam.transform.position;
        }
    }
}

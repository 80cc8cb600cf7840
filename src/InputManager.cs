/*
 * Wraps Unity's legacy Input so that the first touch, whenever any touch exists, stands in for the
 * left mouse button, while the right-click queries read only the mouse.
 */
using UnityEngine;

public static class InputManager
{
    public static bool IsClickBegin() {
        if (Input.touchCount > 0) {
            return Input.GetTouch (0).phase == TouchPhase.Began;
        }
        return Input.GetMouseButtonDown (0);
    }

    public static bool IsClickHeld() {
        if (Input.touchCount > 0) {
            // Any touch phase except Ended counts as held, so a Canceled touch also reads as held.
            return (Input.GetTouch (0).phase != TouchPhase.Ended);
        }
        return Input.GetMouseButton (0);
    }

    public static bool IsClickUp() {
        if (Input.touchCount > 0) {
            return Input.GetTouch (0).phase == TouchPhase.Ended;
        }
        return Input.GetMouseButtonUp (0);
    }

    public static bool IsRightClickBegin() {
        return Input.GetMouseButtonDown(1);
    }

    public static bool IsRightClickHeld() {
        return Input.GetMouseButton (1);
    }

    public static bool IsRightClickUp() {
        return Input.GetMouseButtonUp (1);
    }

    /// <summary>
    /// Returns the mouse position even while touches are active; touch positions are not read here.
    /// </summary>
    public static Vector3 ClickPosition() {
        return Input.mousePosition;
    }

    /// <summary>
    /// Returns distance between two finger touch positions. Only works on mobile devices.
    /// </summary>
    public static float GetTouchPairDist() {
        // Precondition: Input.touchCount must be at least two, since touch indices 0 and 1 are
        // both read.
        return Vector3.Distance (Input.GetTouch (0).position, Input.GetTouch (1).position);
    }
}

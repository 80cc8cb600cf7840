/*
 * Single query that returns a hover card position as a Vector2 in screen space.
 */
using UnityEngine;

public interface IHoverInspectionRegionProvider
{
    public Vector2 GetHoverCardScreenSpacePosition();
}

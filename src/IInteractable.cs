/*
 * Pointer-interaction contract made of a readiness flag, a settable last raycast, and five
 * callbacks that each receive a TouchInfo.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IInteractable
{
    bool canInteract { get; }
    RaycastResult LastRaycast { get; set; }
    void OnDown(TouchInfo info);
    void OnUp(TouchInfo info);
    void OnDrag(TouchInfo info);
    void OnEnter(TouchInfo info);
    void OnExit(TouchInfo info);
}

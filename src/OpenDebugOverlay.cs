/*
 * ToggleDebugOverlay has an empty body, so calling it has no effect.
 */
using UnityEngine;

public class OpenDebugOverlay : MonoBehaviour
{
    public void ToggleDebugOverlay() { }
}

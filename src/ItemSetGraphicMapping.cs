/*
 * Declares two empty components; the gizmo requires an ItemSetGraphicsLoader beside it.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ItemSetGraphicsLoader))]
public class ItemSetDebugGizmo : MonoBehaviour { }

public class ItemSetGraphicMapping : MonoBehaviour
{
    public void Reset() { }
}

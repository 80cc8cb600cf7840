/*
 * Scales this object in x and y to a rect's size times per-axis factors, with z fixed at 1.
 */
using UnityEngine;

public class RectScaledObject : MonoBehaviour
{
    [SerializeField] private Vector2 scaleFactor = Vector3.one;

    public void AlignToRect(RectTransform rt)
    {
        transform.localScale = new Vector3(scaleFactor.x * rt.rect.width, scaleFactor.y * rt.rect.height, 1f);
    }
}

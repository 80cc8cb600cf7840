// The game's own UI: spawns elements evenly round a circle on a wheel that can be spun by dragging.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class RadialLayoutGroup<T> : MonoBehaviour, IDragHandler where T : Component
{
    [SerializeField] private T elementPrefab;
    [SerializeField] private RectTransform wheelRoot;
    [SerializeField] private float radius = 200f;
    [SerializeField] private float startAngle = 90f;

    protected readonly List<T> spawnedItems = new List<T>();

    private float wheelRotation;

    private Transform WheelRoot => wheelRoot ? wheelRoot : transform;

    /// <summary>
    /// Replaces the elements with the given number of new ones, placed clockwise from the start angle.
    /// </summary>
    protected void SpawnElements(int count)
    {
        foreach (T item in spawnedItems)
        {
            if (item) Destroy(item.gameObject);
        }
        spawnedItems.Clear();

        for (int i = 0; i < count; i++)
        {
            T item = Instantiate(elementPrefab, WheelRoot, false);
            float angle = (startAngle - 360f * i / count) * Mathf.Deg2Rad;
            item.transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
            spawnedItems.Add(item);
        }

        SetupElements(spawnedItems);
        SetRotation(wheelRotation);
    }

    protected void ResetRotation()
    {
        SetRotation(0f);
    }

    protected abstract void SetupElements(List<T> elements);

    protected virtual void OnWheelRotationChanged(float newRotation)
    {
    }

    /// <summary>
    /// Spins the wheel by the angle the pointer moved round its centre.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        Vector2 centre = WheelRoot.position;
        Vector2 from = eventData.position - eventData.delta - centre;
        Vector2 to = eventData.position - centre;
        float turned = Mathf.DeltaAngle(Mathf.Atan2(from.y, from.x) * Mathf.Rad2Deg, Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg);
        SetRotation(wheelRotation + turned);
    }

    private void SetRotation(float rotation)
    {
        wheelRotation = rotation;
        WheelRoot.localRotation = Quaternion.Euler(0f, 0f, rotation);
        OnWheelRotationChanged(rotation);
    }
}

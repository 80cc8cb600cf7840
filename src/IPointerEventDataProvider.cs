/*
 * Returns the last PointerEventData recorded for an integer pointer id.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IPointerEventDataProvider
{
    public PointerEventData LastPointerEventData(int id);
}

/*
 * Makes the standalone input module's protected last-pointer-event lookup public through the
 * provider interface.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Runtime.CompilerServices;

public class ExposedInputModule : StandaloneInputModule, IPointerEventDataProvider
{
    public PointerEventData LastPointerEventData(int id)
    {
        return GetLastPointerEventData(id);
    }
}

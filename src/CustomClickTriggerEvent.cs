/*
 * Serializable UnityEvent carrying the clicked trigger, so handlers can be assigned in the
 * Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class CustomClickTriggerEvent : UnityEvent<CustomClickTrigger>
{
}

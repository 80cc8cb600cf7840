/*
 * Attaches to a serialized field the name of another field, the values it is compared with, a
 * drawing style and a way to disable it, for an inspector drawer to read; several may be placed on
 * one field.
 */
using System;
using UnityEngine;

/// <summary>
/// Inspector hint: the field is drawn (or editable) only while the named field equals one of the
/// compared values.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class DrawIfAttribute : PropertyAttribute
{
    public enum GUIType
    {
        Default,
        ReadOnly,
        Slider,
    }

    public enum DisablingType
    {
        ReadOnly,
        DontDraw,
    }

    public string comparedPropertyName { get; private set; }
    public object[] comparedValues { get; private set; }
    public GUIType guiType { get; private set; }
    public DisablingType disablingType { get; private set; }

    /// <summary>
    /// Wraps the single value in a one-element array, so both constructors expose comparedValues in
    /// the same shape.
    /// </summary>
    public DrawIfAttribute(string comparedPropertyName, object comparedValue, GUIType guiType, DisablingType disablingType = DisablingType.DontDraw)
    {
        this.comparedPropertyName = comparedPropertyName;
        comparedValues = new[] { comparedValue };
        this.guiType = guiType;
        this.disablingType = disablingType;
    }

    /// <summary>
    /// Takes any number of values; the style falls back to Default and the disabling to DontDraw.
    /// </summary>
    public DrawIfAttribute(string comparedPropertyName, params object[] comparedValues)
    {
        this.comparedPropertyName = comparedPropertyName;
        this.comparedValues = comparedValues;
        guiType = GUIType.Default;
        disablingType = DisablingType.DontDraw;
    }
}

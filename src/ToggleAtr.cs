using System;

/// <summary> 
/// A checkbox to enable or disable something based on a boolean value.
///
/// Attach to a field for reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ToggleAtr : Attribute {
}

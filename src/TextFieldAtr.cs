using System;

/// <summary>
/// A text field to input arbitrary text.
///
/// Attach to a field for reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class TextFieldAtr : Attribute {
}

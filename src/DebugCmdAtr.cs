using System;
using JetBrains.Annotations;

/// <summary>
/// Attach to a method to add it as debug button in the debug menu.
///     
/// To add a method to debug use the following format
///     AddDebugMethod("Button Text", Method, "Layover/Dropdown Path");
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class DebugCmdAtr : Attribute {
	public string LayoverPath;

	/// <summary>
	/// A null path leaves placement to the menu.
	/// </summary>
	public DebugCmdAtr([CanBeNull] string ezPath = null) {
		LayoverPath = ezPath;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A drop down field, displaying either stored entries or fallback entries.
///
/// Attach to either a field or a property for reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DropdownAtr : Attribute {
	/// <summary>
	/// Always empty; used where an attribute gives no entries.
	/// </summary>
	public static IEnumerable<string> FallbackEntries => Enumerable.Empty<string>();
	public IEnumerable<string> StoredEntries { get; }
	
	public DropdownAtr(string[] entries) {
		// The array is stored as given, so changes to it later show in the dropdown.
		StoredEntries = entries;
	}
}

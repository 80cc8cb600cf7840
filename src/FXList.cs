using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

public class FXList : MonoBehaviour
{
	private string path = "Assets/Content/Resources/Effects/AuthoredFX/";
	/// <summary>
	/// listName is a relative path, resolved against the process's current working directory.
	/// </summary>
	private string listName = "authoredFX.json";
	private List<string> authoredFXNames = new List<string>();

	public void FindFXNames()
	{
	}

	public void WriteFXNamesToJSON()
	{
		List<string> _quotedNames = new List<string>();
		foreach ( string _fxName in authoredFXNames )
		{
			_quotedNames.Add("\"" + _fxName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
		}
		File.WriteAllText(listName, "{\"strings\":[" + string.Join(",", _quotedNames.ToArray()) + "]}");

	}
}

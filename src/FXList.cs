/*
 * Writes the held FX name list as JSON to the file named by listName. That relative name resolves
 * against the process's current working directory. The list starts empty.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEditor;
using UnityEngine;

public class FXList : MonoBehaviour
{
	private string path = "Assets/Content/Resources/Effects/AuthoredFX/";
	private string listName = "authoredFX.json";
	private List<string> authoredFXNames = new List<string>();

	public void FindFXNames()
	{
	}

	public void WriteFXNamesToJSON()
	{
		// Written in the form FXManager reads back.
		File.WriteAllText(listName, JsonConvert.SerializeObject(new FXManager.JSONStringArray { strings = authoredFXNames }));

	}
}

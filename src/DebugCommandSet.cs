using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

// Placing this in a separate class from DebugPanelNavigator to avoid editor YAML deserialization errors.
[Serializable]
public class DebugCommandSet
{
    public static readonly string CommandSetExtension = "dcs";
    public static readonly string DefaultSavePathFormat = "{0}/DebugCommandSets";
    public static readonly string FileNamePathFormat = $"{{0}}.{CommandSetExtension}";
    private static string lastSaveFolder = null;

    [field: SerializeField]
    public string Name { get; private set; }

    /// <summary>
    /// Determines whether to save on modify.
    /// Added for code clarity
    /// </summary>
    [SerializeField]
    private bool saveOnModify;
    
    /// <summary>
    /// Backing store for the class
    /// This list is populated as commands are run
    /// </summary>
    [SerializeField]
    private List<string> commands = new List<string>();

    /// <summary>
    /// The folder is made from Application.persistentDataPath plus "/DebugCommandSets".
    /// </summary>
    public static string DefaultSavePath => string.Format(DefaultSavePathFormat, Application.persistentDataPath);
    private static string FileNameWithExtension(string filename) => string.Format(FileNamePathFormat, filename);
    /// <summary>
    /// For example "Foo" gives "&lt;persistentDataPath&gt;/DebugCommandSets/Foo.dcs".
    /// </summary>
    public static string GetFullSavePath(string filename) => DefaultSavePath + "/" + FileNameWithExtension(filename);

    public static IEnumerable<string> GetFilenamesInDefaultSaveDirectory()
    {
        // Throws if the folder does not exist yet; it is only created on the first save.
        var filePaths = Directory.GetFiles(DefaultSavePath);
        foreach (var path in filePaths)
        {
            // Takes the later of the two separators so that paths using either separator style
            // still give the bare file name.
            int lastSeparator = Math.Max(path.LastIndexOf(Path.DirectorySeparatorChar), path.LastIndexOf(Path.AltDirectorySeparatorChar));
            // Trims the folder and the extension; the end index sits just before the last dot.
            yield return path.SubstringIndexed(lastSeparator + 1, path.LastIndexOf('.') - 1);
        }
    }

    /// <summary>
    /// Public contstructor for command sets. Informs the state of save on modify
    /// </summary>
    /// <param name="saveOnModify"></param>
    public DebugCommandSet(string name, bool saveOnModify)
    {
        this.Name = name;
        this.saveOnModify = saveOnModify;
    }

    public DebugCommandSet(string name, bool saveOnModify, IEnumerable<string> commands)
    {
        Name = name;
        this.saveOnModify = saveOnModify;
        foreach(var command in commands)
        {
            Add(command);
        }
    }


    /// <summary>
    /// Exposing the list of commands inside the command set
    /// Done to avoid string modification in the current implementation
    /// </summary>
    public IReadOnlyList<string> Commands => commands;

    /// <summary>
    /// Add method is exposed for consistency and posterity
    /// Handles the save on modify
    /// </summary>
    /// <param name="command"></param>
    public void Add(string command)
    {
        // New commands go to the front, so the list runs newest first.
        commands.Insert(0, command);
        if (saveOnModify)
        {
        }
    }

    /// <summary>
    /// Remove method is here for posterity
    /// Handles the save on modify
    /// </summary>
    /// <param name="command"></param>
    public void Remove(string command)
    {
        // Only the first match is removed when a command appears more than once.
        int index = commands.FindIndex(s => s.Equals(command));
        if (index < 0)
        {
            Debug.LogWarning("Command with matching input string not found in '" + Name + "' CommandSet:\n" + command);
            return;
        }

        commands.RemoveAt(index);

        if (saveOnModify)
        {
        }
    }

    /// <summary>
    /// Helper method to determine containment relationships
    /// </summary>
    public bool IsCommandRegistered(string command)
    {
        return commands.Contains(command);
    }

    /// <summary>
    /// Removes all strings from the command list.
    /// </summary>

    public void Clear()
    {
        commands.Clear();

        if (saveOnModify)
        {
        }
    }

    /// <summary>
    /// This is exposed as a convenience method. Could be replaced by insertion at 0, but provides simpler abstraction.
    /// </summary>
    /// <param name="command"></param>
    public void MoveCommandToFront(string command)
    {
        int index = commands.FindIndex(s => s.Equals(command));
        if (index < 0)
        {
            Debug.LogWarning("Failed to move command to front! Command not yet in commands list:\n" + command);
            return;
        }

        // The command is removed before Add so that it ends up at index 0 once and is not
        // duplicated.
        commands.RemoveAt(index);
        Add(command);
    }

    /// <summary>
    /// Creates a new DebugCommandSet based on whether a saved command set can be found in the persistent data path.
    /// </summary>
    public static DebugCommandSet LoadOrCreate(string name, bool saveOnModify)
    {
        // A file that is found wins, and its saved saveOnModify replaces the value passed in.
        return LoadFromDefaultDirectory(name) ?? new DebugCommandSet(name, saveOnModify);
    }

    [CanBeNull]
    public static DebugCommandSet LoadFromFile(string fullLoadPath)
    {
        if (!File.Exists(fullLoadPath))
        {
            return null;
        }

        // Throws if the file content is not valid JSON; LoadFileFromDropdownIndex catches this.
        return JsonUtility.FromJson<DebugCommandSet>(File.ReadAllText(fullLoadPath));
    }

    public static DebugCommandSet LoadFromDefaultDirectory(string filename_noExt)
    {
        return LoadFromFile(GetFullSavePath(filename_noExt));
    }

    /// <summary>
    /// Checks that the embedded Name can be used as the file name for saving.
    /// </summary>
    [Conditional("ENABLE_DEBUG")]
    public void SaveToDefaultDirectoryWithName()
    {
        if (Name.IsNullOrEmpty())
        {
            Debug.LogError("DebugCommandSet's name is null or empty, so cannot be used as a save file name.");
            return;
        }
    }

    /// <summary>
    /// Pushes a JSON of our command set into the persistent data folder for use by developers.
    /// </summary>
    [Conditional("ENABLE_DEBUG")]
    public void SaveToDefaultDirectory(string fileName)
    {
        string dirToSave = DefaultSavePath;

        if (!Directory.Exists(dirToSave))
        {
            // The directory must exist first, because File.WriteAllText does not create folders.
            Directory.CreateDirectory(dirToSave);
        }

        File.WriteAllText(GetFullSavePath(fileName), JsonUtility.ToJson(this));
    }

}

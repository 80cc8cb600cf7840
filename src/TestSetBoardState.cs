using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Debug tool: keeps a board state the server sends for the current match as a file (info[0] the
/// state's name, info[1] its data) in the folder the saved-state loader reads, and remembers it as
/// the last saved state.
/// </summary>
public class TestSetBoardState : ManagerSingleton<TestSetBoardState>
{
    private static readonly string savedStatesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CardLogicEditorDeckBuilder");

    public void SetState(object[] info)
    {
        string fileName = info[0]?.ToString() ?? "";
        Directory.CreateDirectory(savedStatesFolder);
        File.WriteAllText(Path.Combine(savedStatesFolder, fileName), info.Length > 1 ? info[1]?.ToString() ?? "" : "");
        PlayerPrefs.SetString("LastSavedGameState", fileName);
        PlayerPrefs.Save();
    }
}

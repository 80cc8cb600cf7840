/*
 * Base for debug panels that list command strings as history entries and let the user save or load
 * them as command set files. Subclasses supply the list to show, the set the entries modify, and
 * what to do with a loaded set. The header has three states: the panel's normal utilities, a
 * Cancel/name field/Save row, or a Cancel/file dropdown row. Changing state stores it and asks the
 * parent navigator to refresh the header. The setups for those rows are built lazily and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public abstract class DebugCommandSetDisplayPanel : DebugLayoverPanel
{
    private enum FileIOState
    {
        None,
        SelectLoad,
        SaveName
    }

    /// <summary>
    /// Defaults to None, so the panel's own header utilities show until a load or save context
    /// begins.
    /// </summary>
    private FileIOState ioState;
    
    /// <summary>
    /// Cached setups, built on first use and reused on every later header refresh, so the same
    /// setup instances come back each time.
    /// </summary>
    private DebugUtilityButton.SetupParams resetIoButton;
    private DebugDropdown.SetupParams filePickerDropdown;
    
    private DebugTextField.SetupParams saveNameTextField;
    private DebugUtilityButton.SetupParams saveUtilButton;
    /// <summary>
    /// Only OnSaveNameEntered sets this; it stays null until the field reports a value, and
    /// SaveCurrentContentsToFile rejects null or empty.
    /// </summary>
    private string userDefinedSaveName;

    protected abstract void ReflectChangesToFavoriteStatus();

    protected abstract IReadOnlyList<string> GetDisplayedCommandList();

    protected abstract DebugCommandSet GetCommandSetForModification();

    /// <summary>
    /// Clears the pooled entries first; Show_Custom skips this because Hide has already recycled
    /// them.
    /// </summary>
    public void RefreshContents()
    {
        CleanupPooledUiElements();
        PopulateElements(GetDisplayedCommandList(), GetCommandSetForModification());
    }

    protected override void Show_Custom()
    {
        PopulateElements(GetDisplayedCommandList(), GetCommandSetForModification());
        // Every show starts in the normal header state, dropping any load or save row left open.
        ResetUtilsFileIO();
    }

    public void RefreshElementUsability()
    {
        ExecuteActionOnUiElementsOfType<DebugHistoryEntry>(historyEntry =>
        {
            historyEntry.RefreshUsability();
        });
    }

    protected void PopulateElements(IReadOnlyList<string> commands, DebugCommandSet sourceCommandSet)
    {
        // One entry per command, in list order; a null set falls back to the layover's favorites,
        // so every entry gets a set to modify.
        SpawnUiElementsToGroup(commands.Select(command => new DebugHistoryEntry.SetupParams(
            parentLayover.CommandRunner,
            sourceCommandSet ?? parentLayover.FavoriteCommands,
            command,
            parentLayover.Navigation.Panels,
            ReflectChangesToFavoriteStatus
            )));
    }

    #region FileIO

    private DebugDropdown.SetupParams GetFilePickerDropdownSetup()
    {
        // The dropdown's options come from GetSaveFilesInPersistentDataPath, the current listing
        // of saved files.
        return filePickerDropdown ??
               (filePickerDropdown = new DebugDropdown.SetupParams(
                   "Load",
                   string.Empty,
                   DataScope.Local,
                   GetSaveFilesInPersistentDataPath,
                   LoadFileFromDropdownIndex,
                   null));
    }

    private DebugUtilityButton.SetupParams GetResetButtonSetup()
    {
        return resetIoButton ??
               (resetIoButton = new DebugUtilityButton.SetupParams(
                   "Cancel",
                   GetResetEvent()));
    }

    private DebugTextField.SetupParams GetSaveNameTextField()
    {
        return saveNameTextField ??
               (saveNameTextField = new DebugTextField.SetupParams(
                   "SaveName",
                   string.Empty,
                   DataScope.Local,
                   OnSaveNameEntered,
                   DefaultSaveName,
                   1,
                   false));
    }

    private DebugUtilityButton.SetupParams GetSaveUtilButton()
    {
        return saveUtilButton ??
               (saveUtilButton = new DebugUtilityButton.SetupParams(
                   "Save",
                   GetSaveEvent()));
    }

    private void OnSaveNameEntered(string saveName)
    {
        // Strips folder and extension, so 'dir/Run.dcs' becomes 'Run' and the .dcs extension is
        // not doubled.
        userDefinedSaveName = Path.GetFileNameWithoutExtension(saveName);
    }

    private string DefaultSaveName()
    {
        return "NewCommandSet";
    }

    private UnityEngine.Events.UnityEvent GetResetEvent()
    {
        UnityEngine.Events.UnityEvent cancelEvent = new UnityEngine.Events.UnityEvent();
        cancelEvent.AddListener(ResetUtilsFileIO);

        return cancelEvent;
    }

    private UnityEngine.Events.UnityEvent GetSaveEvent()
    {
        UnityEngine.Events.UnityEvent cancelEvent = new UnityEngine.Events.UnityEvent();
        cancelEvent.AddListener(SaveCurrentContentsToFile);

        return cancelEvent;
    }

    private void ResetUtilsFileIO()
    {
        SetHeaderUtilsForFileIoState(FileIOState.None);
    }

    public void BeginFileLoadContext()
    {
        SetHeaderUtilsForFileIoState(FileIOState.SelectLoad);
    }

    public void BeginFileSaveContext()
    {
        SetHeaderUtilsForFileIoState(FileIOState.SaveName);
    }

    private void LoadFileFromDropdownIndex(int index)
    {
        DebugCommandSet loadedCommandSet;
        try
        {
            // Lists the directory again and picks by index; if files changed since the dropdown
            // was filled, the index may point to another file or be out of range, which throws
            // into the catch.
            string selectedFilename = GetFilePickerDropdownSetup().dropdownOptionGetter().ElementAt(index);

            loadedCommandSet = DebugCommandSet.LoadFromDefaultDirectory(selectedFilename);
            
            AssignLoadedCommandSet(loadedCommandSet);

            ParentNavigator.DisplayMessage($"'{selectedFilename}' Loaded");
        }
        catch (Exception e)
        {
            // Any failure in listing, reading or parsing lands here; the panel reports the index
            // because no file name is known.
            ParentNavigator.DisplayMessage($"Loading file {index} failed!");
            Debug.LogError($"Couldn't load command set at index {index}: exception was thrown!\n{e}");
            Debug.LogException(e);
        }

        // Runs on success and failure alike: the header returns to normal and the list is rebuilt
        // from whatever set the subclass now holds.
        ResetUtilsFileIO();
        RefreshContents();
    }

    /// <summary>
    /// Hook for subclasses to keep the loaded set; the base does nothing, so a panel that doesn't
    /// override it shows the same list after a load.
    /// </summary>
    protected virtual void AssignLoadedCommandSet(DebugCommandSet loadedCommandSet)
    {
        
    }

    private void SaveCurrentContentsToFile()
    {
        // Saving needs a name typed into the field; the text field's default name alone does not
        // pass this check.
        if (userDefinedSaveName.IsNullOrEmpty())
        {
            ParentNavigator.DisplayMessage("No Save Name Entered!");
            return;
        }

        new DebugCommandSet(userDefinedSaveName, true, GetDisplayedCommandList());
        
        ParentNavigator.DisplayMessage($"'{userDefinedSaveName}.dcs' saved to PDP!");
        ResetUtilsFileIO();
    }

    /// <summary>
    /// Only *.dcs files are listed. Nothing is listed when the save folder has not been
    /// created yet.
    /// </summary>
    private static IEnumerable<string> GetSaveFilesInPersistentDataPath()
    {
        if (!Directory.Exists(DebugCommandSet.DefaultSavePath))
        {
            yield break;
        }
        // The search pattern is FileNamePathFormat filled with '*': '{0}.dcs' becomes '*.dcs'.
        var filesInDir = Directory.GetFiles(DebugCommandSet.DefaultSavePath, string.Format(DebugCommandSet.FileNamePathFormat, "*"));

        foreach (var filePath in filesInDir)
        {
            yield return Path.GetFileNameWithoutExtension(filePath);
        }
    }

    private void SetHeaderUtilsForFileIoState(FileIOState newState)
    {
        ioState = newState;
        
        RefreshUtils();
    }

    private void RefreshUtils()
    {
        // Null-conditional: before Initialize has run, or when the parent isn't a
        // DebugPanelNavigation, a state change is only recorded.
        ParentNavigator?.RefreshPanelUtilsHeader();
    }
    
    public override IEnumerable<DebugLayoverUiElementSetup> HeaderUtilities
    {
        get
        {
            switch (ioState)
            {
                case FileIOState.None:
                    // None passes through the base getter, i.e. the panel's serialized header
                    // buttons.
                    foreach (var utilElement in base.HeaderUtilities)
                    {
                        yield return utilElement;
                    }
                    break;

                case FileIOState.SaveName:
                    yield return GetResetButtonSetup();
                    yield return GetSaveNameTextField();
                    yield return GetSaveUtilButton();
                    break;

                case FileIOState.SelectLoad:
                    yield return GetResetButtonSetup();
                    yield return GetFilePickerDropdownSetup();
                    break;
            }
        }
    }

    #endregion

}

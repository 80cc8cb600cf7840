/*
 * Runs a debug screen whose entries live in a tree of directories rooted at "Root", each holding
 * subdirectories and a list of UI setup packets. Registration methods turn slash-separated paths
 * into directories through PrepareDirectory, which creates any that are missing. ChangeDirectory
 * makes one directory active and spawns its subdirectory buttons, then its entries. The search
 * field replaces that view through ForceDisplayContents, and the periodic callback from OnEnable
 * reads the shared activeDirectory. Initialize_Custom must run before any path is registered or
 * resolved, because it creates the root those walks start from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static StringExtensions;

public class EasyDebugScreen : DebugLayoverScreen, IDebugCommandUser
{
    /// <summary>
    /// Refresh Debug Buttons periodically because for some buttons, the enabled/disabled
    /// state is dependent on outside factors
    /// </summary>
    [SerializeField] private float validityRefreshInterval = .33f;

    [SerializeField] private float commandVerticalSpacing = 30;

    /// <summary>
    /// A directory node: AccessName is its full path, built from the parent chain at construction,
    /// and DisplayName is its own segment.
    /// </summary>
    public class DebugDirectory : DebugLayoverUiElementSetup<DebugLayoverDirectoryButton>
    {
        public string DirectoryName => DisplayName;
        
        private readonly DebugDirectory parentDir;
        public DebugDirectory ParentDir => parentDir;
        
        public readonly List<DebugLayoverUiElementSetup> ContentSetupList = new List<DebugLayoverUiElementSetup>();

        private readonly List<DebugDirectory> subdirectories = new List<DebugDirectory>();
        public List<DebugDirectory> Subdirectories => subdirectories;

        /// <summary>
        /// Only the root has no parent.
        /// </summary>
        public bool IsRootDirectory => parentDir == null;
        
        private readonly EasyDebugScreen parentScreen;
        
        /// <summary>
        /// The path is computed from the parent before the fields are set. For example, a child
        /// "Player" of "Cheats" under the root gets "Root/Cheats/Player".
        /// </summary>
        public DebugDirectory([NotNull] string directoryName, [CanBeNull] DebugDirectory parentDir, [CanBeNull] EasyDebugScreen parentScreen)
            : base(directoryName, GetPath(parentDir, directoryName))
        {
            this.parentDir = parentDir;
            this.parentScreen = parentScreen;
        }

        public void AddDirectory(DebugDirectory debugDirectory)
        {
            subdirectories.Add(debugDirectory);
        }

        public DebugDirectory FindChildDirectory(string childName)
        {
            // Uses the first exact, case-sensitive name match and returns null when there is none.
            var childIdx = subdirectories.FindIndex((child) => child.DirectoryName.Equals(childName));
            if (childIdx < 0)
            {
                return null;
            }

            return subdirectories[childIdx];
        }
        
        public void RemoveExistingUiEntrySetupData(string paramName)
        {
            // Removes only the first entry with that access name; a name that isn't present is
            // ignored.
            var paramEntryIdx = ContentSetupList.FindIndex((entry) => entry.AccessName.Equals(paramName));
            if (paramEntryIdx >= 0)
            {
                ContentSetupList.RemoveAt(paramEntryIdx);
            }
        }

        public void AddUiElementSetupData(DebugLayoverUiElementSetup newSetupData)
        {
            ContentSetupList.Add(newSetupData);    
        }

        public string GetPath()
        {
            return GetPath(parentDir, DirectoryName);
        }

        public void SetAsActiveDirectory()
        {
            parentScreen.ChangeDirectory(this);
        }

        public override string GetDescription()
        {
            return AccessName;
        }

        /// <summary>
        /// Recurses up the parent chain, so each call takes one step per ancestor.
        /// </summary>
        private static string GetPath([CanBeNull] DebugDirectory parentDir, string myName)
        {
            if (parentDir != null)
            {
                return parentDir.GetPath() + "/" + myName;
            }
            else
            {
                return myName;
            }
        }

        /// <summary>
        /// Yields only the elements currently spawned for this directory's packets that are of type
        /// T; packets not on screen are skipped.
        /// </summary>
        public IEnumerable<T> ActiveDirectoryElementsOfType<T>() where T : DebugLayoverUiElement
        {
            foreach (var uiElementPacket in ContentSetupList)
            {
                if (uiElementPacket.SpawnedElement)
                {
                    if (uiElementPacket.SpawnedElement is T typedElement)
                    {
                        yield return typedElement;
                    }
                }
            }
        }
        
        public void RemoveAllSetupDataForUiType<T>() where T : DebugLayoverUiElement
        {
            // Walking from the end keeps RemoveAt from shifting entries not yet checked. Going
            // forward instead, removing index 1 would move index 2 down to 1, and that entry would
            // be skipped.
            for (int paramEntryIdx = ContentSetupList.Count - 1; paramEntryIdx >= 0; paramEntryIdx--)
            {
                // This is exact type equality, so packets that target a subclass of T are kept.
                if (ContentSetupList[paramEntryIdx].TargetTypeForSetup == typeof(T))
                {
                    ContentSetupList.RemoveAt(paramEntryIdx);
                }
            }
        }
        
        public void RemoveNamedItemForUiType<T>(string itemName) where T : DebugLayoverUiElement
        {
            var uiTypeToRemove = typeof(T);
            // Removes only the first packet whose target UI type is exactly T and whose display
            // name matches.
            var itemToRemoveIdx = ContentSetupList.FindIndex(entry => entry.TargetTypeForSetup == uiTypeToRemove && entry.DisplayName.Equals(itemName));
            if (itemToRemoveIdx >= 0)
            {
                ContentSetupList.RemoveAt(itemToRemoveIdx);
            }
        }
        
        public void RemoveAllSetupDataOfSetupType<T>() where T : DebugLayoverUiElementSetup
        {
            for (int paramEntryIdx = ContentSetupList.Count - 1; paramEntryIdx >= 0; paramEntryIdx--)
            {
                // Compares the packet's runtime type exactly, so packets of subclasses of T are
                // kept.
                if (ContentSetupList[paramEntryIdx].GetType() == typeof(T))
                {
                    ContentSetupList.RemoveAt(paramEntryIdx);
                }
            }
        }
        
        public void RemoveNamedItemOfSetupType<T>(string itemName) where T : DebugLayoverUiElementSetup
        {
            var setupTypeToRemove = typeof(T);
            var itemToRemoveIdx = ContentSetupList.FindIndex(entry => entry.GetType() == setupTypeToRemove && entry.DisplayName.Equals(itemName));
            if (itemToRemoveIdx >= 0)
            {
                ContentSetupList.RemoveAt(itemToRemoveIdx);
            }
        }

        public void RefreshButtonUsability()
        {
            foreach (var button in this.ActiveDirectoryElementsOfType<DebugLayoverButton>())
            {
                button.RefreshValidity();
            }
        }

        /// <summary>
        /// Calls to a Conditional method are compiled away unless ENABLE_DEBUG is defined where the
        /// call is compiled; this holds for every method marked this way here.
        /// </summary>
        [System.Diagnostics.Conditional("ENABLE_DEBUG")]
        public void RefreshDirectoryItemsOfType<T>() where T : DebugLayoverUiElement
        {
            foreach (var debugLayoverUiElement in this.ActiveDirectoryElementsOfType<T>())
            {
                // The setup data is read before Cleanup and fed back into Setup, which rebuilds
                // each spawned element from its current packet.
                var currentSetupData = debugLayoverUiElement.CachedSetupData;
                debugLayoverUiElement.Cleanup();
                debugLayoverUiElement.Setup(currentSetupData);
            }
        }

        [System.Diagnostics.Conditional("ENABLE_DEBUG")]
        public void RefreshDirectoryModelsOfType<T>() where T : DebugLayoverUiElementSetup
        {
            foreach (var uiElementPacket in ContentSetupList)
            {
                uiElementPacket.RefreshModelCaches(true);
            }
        }

        public override void RenderToEditorPanel(IEasyDebugEditorPanelRenderer ezDebugEditor)
        {
            // The IMGUI button shows the name with a trailing slash and returns true on the frame
            // it is clicked; the editor panel then shows this directory.
            if (GUILayout.Button($"{DirectoryName}/"))
            {
                ezDebugEditor.SetActiveDirectory(this);
            }
        }
    }

    [SerializeField] private DebugToggle directoryVisibilityToggle;
    [SerializeField] private DebugCommandSearchField searchField;

    [SerializeField] private Button backButton;
    [SerializeField] private TextMeshProUGUI pathDisplay;
    
    
    private DebugDirectory rootDirectory;
    private DebugDirectory activeDirectory;
    
    private DebugToggle.SetupParams directoryVisibilityToggleModel;

    /// <summary>
    /// Built on first access and kept, so the toggle set up in Initialize_Custom and the check in
    /// PopulateDirectoryContents read the same CurrentValue. Changes go to
    /// SetVisibilityOfDirectories.
    /// </summary>
    private DebugToggle.SetupParams DirectoryVisibilityToggleModel =>
        directoryVisibilityToggleModel ?? (directoryVisibilityToggleModel = new DebugToggle.SetupParams(
                   "Show Subdirectories", "ShowDirs", DataScope.Global, 
                   () => true,
                   SetVisibilityOfDirectories,
                   false
                   ));

    /// <summary>
    /// Raised by AddUiEntryToDirectory with the registered packet and its full path.
    /// </summary>
    public event Action<DebugLayoverUiElementSetup, string> OnUiElementRegistered;

    public DebugCommandRunner CommandRunner { get; private set; }
    public DebugCommandRegistry CommandRegistry { get; private set; }
    public DebugVariableRegistry VariableRegistry { get; private set; }


    

    /// <summary>
    /// CommandRunner is passed into each command button built by AddUiElementsForCommandDefinition,
    /// so assign it before commands are added.
    /// </summary>
    public void AssignRegistries(DebugCommandRunner commandRunner, DebugCommandRegistry commandRegistry, DebugVariableRegistry variableRegistry)
    {
        CommandRunner = commandRunner;
        CommandRegistry = commandRegistry;
        VariableRegistry = variableRegistry;
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    private void OnEnable()
    {
        // Registers a callback for this group, run at validityRefreshInterval, that re-evaluates
        // the active directory's spawned buttons. Nothing happens while no directory is active.
        DebugLayover.InvokePeriodicallyOnUiGroup(this, validityRefreshInterval, (EasyDebugScreen ezDbg) =>
        {
            ezDbg.activeDirectory?.RefreshButtonUsability();
        });
    }

    public void RefreshActiveMessages()
    {
        // Re-reads the text of each DebugMessage spawned in this group from its message getter.
        this.ExecuteActionOnUiElementsOfType<DebugMessage>(msg => msg.UpdateTextWithMessageGetter());
    }
    

    public override string HeaderTitle => "Easy Debug";

    public void GoBack()
    {
        // The back button is only interactable below the root.
        ChangeDirectory(activeDirectory.ParentDir);
    }

    protected override void Initialize_Custom(DebugLayover parentLayover, DebugUiElementPool uiPool, DebugLayoverUiGroup parentGroup)
    {
        // The toggle is set up from the shared model before any directory is shown, because
        // PopulateDirectoryContents shows or hides it.
        directoryVisibilityToggle.Setup(DirectoryVisibilityToggleModel);
        
        rootDirectory = new DebugDirectory("Root", null, this);
        
        // An active directory that is already set is kept; otherwise the view starts at the root.
        if (activeDirectory == null)
        {
            activeDirectory = rootDirectory;
        }
        
        if (searchField)
        {
            // The search bar receives this screen so it can enumerate all entries and replace the
            // displayed contents.
            searchField.SetUpSearchBar(new DebugCommandSearchField.SetupParams(this));
        }
    }

    protected override void Show_Custom()
    {
        // Showing the screen rebuilds the view of the active directory.
        Refresh_Custom();
    }

    protected override void Refresh_Custom()
    {
        base.Refresh_Custom();
        // Shows the active directory's subdirectories and entries again.
        ChangeDirectory(activeDirectory);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    [Obsolete("While adding Debug Options as Actions is still supported, it is highly preferred that commands be implemented as " +
              "DebugCommandDefinitions or DelegatedDebugCommands")]
    public void AddDebugOption(string optionPath, Action action, bool hideLayoverAfterInvoke = true)
    {
        // Creates any missing directories on the path; the last segment comes back as the item
        // name.
        PrepareDirectory(optionPath, out var optionName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugOption(DebugCommandDefinition commandDefinition, List<DebugLayoverUiElementSetup> dataProvidingUiElementSetupPackets, bool hideLayoverAfterInvoke = true)
    {
        // The button path comes from the command definition itself.
        var fullPath = commandDefinition.LayoverCommandButtonPath;
        PrepareDirectory(fullPath, out var optionName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugMessage(string messagePath, float height, DebugMessage.GetDefaultMessage defaultMessageGetter, string accessName = "")
    {
        PrepareDirectory(messagePath, out var messageName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugTextField(string optionPath, string paramName, Action<string> onSubmitText, DataScope dataScope, Func<string> defaultTextGetter = null, int numOfLines = 1)
    {
        PrepareDirectory(optionPath, out var optionName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugSlider(string sliderPath, string paramName, float minVal, float maxVal, bool useWhole, Func<float> defaultValGetter, Action<float> onValueChanged, DataScope dataScope)
    {
        PrepareDirectory(sliderPath, out var sliderName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugToggle(string togglePath, DataScope toggleScope, string paramName, Func<bool> defaultStateGetter, DebugToggle.ToggleValueChanged onToggleChanged)
    {
        PrepareDirectory(togglePath, out var toggleName);
    } 

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugDropdown(string dropdownPath, string paramName, DataScope dataScope,
        DebugDropdown.GetDropdownOptions startOptionGetter,
        Action<int> onValueChanged, Func<int> defaultValueGetter)
    {
        PrepareDirectory(dropdownPath, out var optionsName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void RemoveDebugItemAtPath(string optionPath)
    {
        
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddDebugUiElementAtPath(DebugLayoverUiElementSetup uiEntrySetup, string path)
    {
        PrepareDirectory(path, out var uiElementName);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    private void AddUiEntryToDirectory(DebugDirectory dir, DebugLayoverUiElementSetup uiEntrySetup)
    {
        dir.AddUiElementSetupData(uiEntrySetup);
        // Reports the full path of the new entry: a packet "GodMode" in "Root/Cheats" gives
        // "Root/Cheats/GodMode".
        OnUiElementRegistered?.Invoke(uiEntrySetup, $"{dir.GetPath()}/{uiEntrySetup.DisplayName}");
    }

    /// <summary>
    /// Navigate through existing directories using the given target
    /// path. Create directories as necessary. Return the dedicated containing
    /// directory at the end of the full path.
    /// </summary>
    private DebugDirectory PrepareDirectory(string fullPath, out string itemName)
    {
        // "Cheats/Player/GodMode" splits into three segments. "GodMode" becomes the item name, and
        // Cheats, then Player, are found or created under the root. A path with no slash names an
        // item in the root itself, and the root's own name is never part of the input.
        var allDirsInPath = fullPath.Split('/');
        var dirIdxCap = allDirsInPath.Length - 1;
        itemName = allDirsInPath[dirIdxCap];

        var currentDir = rootDirectory;
        for (var i = 0; i < dirIdxCap; i++)
        {
            currentDir = GetSubdirectory(currentDir, allDirsInPath[i]);
        }

        return currentDir;
    }

    private DebugDirectory GetSubdirectory(DebugDirectory currentDirectory, string subDirectoryName)
    {
        // Reuses an existing child with the exact name, so repeated registrations under one path
        // share the same directories.
        var subDir = currentDirectory.Subdirectories.Find(obj => obj.DirectoryName.Equals(subDirectoryName));
        if (subDir == null)
        {
            subDir = new DebugDirectory(subDirectoryName, currentDirectory, this);
            currentDirectory.AddDirectory(subDir);
        }
        return subDir;
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void RemoveDebugItemAtPath<T>(string optionPath) where T : DebugLayoverUiElement
    {
        // The removal path is resolved through PrepareDirectory, so the directories on it are
        // created if they do not exist yet.
        var removalDir = PrepareDirectory(optionPath, out var itemName);
        // A final segment of "*" removes every packet targeting UI type T in that directory; any
        // other name removes the first packet with that display name.
        if (itemName.Equals("*"))
        {
            removalDir.RemoveAllSetupDataForUiType<T>();
        }
        else
        {
            removalDir.RemoveNamedItemForUiType<T>(itemName);
        }
    }
    
    /// <summary>
    /// This will either return a dedicated directory with the given path, or <code>null</code> if no
    /// matching directory exists.
    /// </summary>
    public DebugDirectory GetDirectoryByPath(string path, bool ignoreFinalEntry)
    {
        // Null or empty means the root; any other path starts below the root, as in
        // PrepareDirectory.
        if (string.IsNullOrEmpty(path))
        {
            return rootDirectory;
        }
        
        var splitPath = path.Split('/');
        // Dropping the last segment resolves an item path to its containing directory:
        // "Cheats/Player/GodMode" gives Cheats/Player.
        if (ignoreFinalEntry)
        {
            var copy = new string[splitPath.Length - 1];
            Array.Copy(splitPath, copy, copy.Length);
            splitPath = copy;
        }
        return FindDirectory_Recursive(splitPath, 0, rootDirectory);
    }

    private DebugDirectory FindDirectory_Recursive(string[] splitPath, int currentDepth, DebugDirectory currentDirectory)
    {
        // An empty segment list after trimming the final entry gives the directory searched from,
        // the root.
        if (currentDepth >= splitPath.Length)
        {
            return currentDirectory;
        }
        var targetSubDirName = splitPath[currentDepth];
        // Any missing segment ends the search with null; unlike PrepareDirectory, no directories
        // are created here.
        var targetSubDir = currentDirectory.FindChildDirectory(targetSubDirName);
        if (targetSubDir == null)
        {
            return null;
        }
        
        // The last segment's directory is returned without another recursive call.
        if (currentDepth == splitPath.Length - 1)
        {
            return targetSubDir;
        }

        return FindDirectory_Recursive(splitPath, currentDepth + 1, targetSubDir);
    }
    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void ChangeDirectory(DebugDirectory debugDirectory)
    {
        activeDirectory = debugDirectory;
        PopulateDirectoryContents(activeDirectory);
        // Back is disabled at the root because GoBack moves to ParentDir, which is null there.
        backButton.interactable = !activeDirectory.IsRootDirectory;
        pathDisplay.SetText((activeDirectory ?? rootDirectory).GetPath());
    }

    public void ForceDisplayContents(IEnumerable<DebugLayoverUiElementSetup> forcedContent)
    {
        // Clears the spawned elements and spawns the given packets in order, regardless of
        // directory structure; the search field shows its results this way.
        CleanupPooledUiElements();
        SpawnUiElementsToGroup(forcedContent);
    }

    /// <summary>
    /// Pre-order listing: each directory comes first, then its own entries, then its
    /// subdirectories. For example: Root, Root's entries, Cheats, Cheats' entries, Cheats/Player,
    /// and so on.
    /// </summary>
    public IEnumerable<DebugLayoverUiElementSetup> AllDirectoriesAndContent_DepthFirst()
    {
        foreach (var dirDepthInfo in AllDirectories_DepthFirst())
        {
            yield return dirDepthInfo.Item1;
            foreach (var child in dirDepthInfo.Item1.ContentSetupList)
            {
                yield return child;
            }
        }
    }

    public IEnumerable<(DebugDirectory, int)> AllDirectories_DepthFirst()
    {
        foreach (var dirInfo in TraverseDirectory_DepthFirstRecursive(rootDirectory, 0))
        {
            yield return dirInfo;
        }
    }

    /// <summary>
    /// Yields each directory with its depth before recursing into its subdirectories in list order;
    /// the root has depth 0 and its children depth 1.
    /// </summary>
    private IEnumerable<(DebugDirectory, int)> TraverseDirectory_DepthFirstRecursive(DebugDirectory currentDirectory,
        int depth)
    {
        yield return (currentDirectory, depth);
        foreach (var subDirDepthInfo in currentDirectory.Subdirectories)
        {
            foreach (var dirInfo in TraverseDirectory_DepthFirstRecursive(subDirDepthInfo, depth + 1))
            {
                yield return dirInfo;
            }
        }
    }

    /// <summary>
    /// The toggle appears only when a directory has both subdirectories and entries, so hiding the
    /// subdirectory buttons still leaves something to show.
    /// </summary>
    private bool ShouldShowVisibilityToggleForSubdirectoriesOf(DebugDirectory parentDir)
    {
        return parentDir.Subdirectories.Any() && parentDir.ContentSetupList.Any();
    }

    private void SetVisibilityOfDirectories(bool visible)
    {
        // Acts only on directory buttons currently spawned in this group.
        this.ExecuteActionOnUiElementsOfType<DebugLayoverDirectoryButton>(dirButton => dirButton.gameObject.SetActive(visible));
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void AddUiElementsForCommandDefinition(DebugCommandDefinition commandDefinition)
    {
        // The final path segment is discarded, and the button packet is built from the definition.
        var targetDirectory = PrepareDirectory(commandDefinition.LayoverCommandButtonPath, out _);
        
        
        // ToList builds the argument packets once, so the button and the directory list hold the
        // same instances.
        var argumentUiSetupData = commandDefinition.Parameters
            .Select(paramDef => paramDef.ToUiSetup()).ToList();

        var buttonSetup = new DebugLayoverButton.SetupParams(commandDefinition,
            argumentUiSetupData, CommandRunner, true);
        
        // Insertion order sets display order: the button, then its argument inputs, then a spacer
        // when there is at least one argument.
        targetDirectory.AddUiElementSetupData(buttonSetup);

        var needsVerticalSpacing = false;
        foreach (var arguUiData in argumentUiSetupData)
        {
            targetDirectory.AddUiElementSetupData(arguUiData);
            needsVerticalSpacing = true;
        }
        
        if (needsVerticalSpacing)
        {
            targetDirectory.AddUiElementSetupData(new DebugVerticalSpacer.SetupParams(commandVerticalSpacing));
        }
    }

    private void PopulateDirectoryContents(DebugDirectory directory)
    {
        CleanupPooledUiElements();
        var showDirVisibilityToggle = ShouldShowVisibilityToggleForSubdirectoriesOf(directory);
        directoryVisibilityToggle.gameObject.SetActive(showDirVisibilityToggle);
        
        // Subdirectory buttons are spawned before the entries. Hiding them has to follow their
        // spawning, because SetVisibilityOfDirectories acts only on buttons already spawned, so
        // they are hidden again when the toggle is visible and its value is off.
        SpawnUiElementsToGroup(directory.Subdirectories);
        if (showDirVisibilityToggle && !DirectoryVisibilityToggleModel.CurrentValue)
        {
            SetVisibilityOfDirectories(false);
        }
        SpawnUiElementsToGroup(directory.ContentSetupList);
    }
    
    public void RefreshItems<T>() where T : DebugLayoverUiElement
    {
    }

    public void RefreshAllItems()
    {
        RefreshItems<DebugLayoverUiElement>();
    }

    private IEnumerator PeriodicUsabilityRefresh(float refreshDuration)
    {
        // A single WaitForSeconds is reused on every iteration instead of being allocated each
        // loop, and the loop runs until the coroutine is stopped.
        var waitRefreshDuration = new WaitForSeconds(refreshDuration);
        while (true)
        {
            activeDirectory?.RefreshButtonUsability();
            yield return waitRefreshDuration;
        }
// ReSharper disable once IteratorNeverReturns
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public void UpdateDirectoryMessageHeight(string messagePath, int height)
    {
        var targetDirectory = PrepareDirectory(messagePath, out var messageName);

        // Returns unless the message's directory is the active one, since only spawned
        // DebugMessage elements are updated; PrepareDirectory still creates the directories on the
        // path.
        if (targetDirectory != activeDirectory) return;
        
        this.ExecuteActionOnUiElementsOfType<DebugMessage>((msg) =>
        {
            // Messages that are missing are skipped. Matching uses the exact display name, and
            // every match is resized.
            if (msg && msg.DisplayName.Equals(messageName))
            {
                msg.UpdateHeight(height);
            }
        });
    }
}

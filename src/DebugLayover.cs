using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ComSys.Utilities;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Singleton entry point for the overlay. Most accessors go through Navigation, which initializes
/// the navigation tree lazily on first use, so touching any of them can trigger that
/// initialization.
/// </summary>
public class DebugLayover : MonoSingleton<DebugLayover> {
        static readonly string favoritesFileName = "favorites";
    
    [SerializeField]
    private List<DebugLayoverUiElement> uiElementPrefabs = new List<DebugLayoverUiElement>();

    /// <summary>
    /// A reference to a screen layover that handles the navigation of debug options, general-purpose UI, etc..
    /// </summary>
    public EasyDebugScreen EasyDebug => Navigation.GetScreen<EasyDebugScreen>();

    /// <summary>
    /// A reference to a screen layover that handles the navigation of debug console UI.
    /// </summary>
    public DebugConsoleScreen DebugConsole => Navigation.GetScreen<DebugConsoleScreen>();

    [SerializeField]
    private Canvas debugLayoverCanvas;

    [SerializeField]
    private CanvasGroup debugLayoverCanvasGroup;

    [SerializeField]
    private DebugLayoverNavigation navigation;

    /// <summary>
    /// A reference to the navigation controller that controls which layover screen is visible, the debug panel, and more.
    /// </summary>
    public DebugLayoverNavigation Navigation => GetInitializedNavigation();
    
    /// <summary>
    /// A reference to the container of the debug layover's canvas.
    /// </summary>
    public Canvas DebugLayoverCanvas => debugLayoverCanvas;

    /// <summary>
    /// A reference to the group modeling the various UI options for handling persistent UI elements.
    /// </summary>
    public DebugPersistentUiNavigation PersistentUI => Navigation.PersistentUi;
    
    

    [SerializeField]
    private Transform unusedUiElementParent;

    /// <summary>
    /// A central point to register and execute commands for the debug layover.
    /// </summary>
    public DebugCommandRunner CommandRunner => _backing_commandRunner 
        ?? (_backing_commandRunner = new DebugCommandRunner(commandRegistry));

    DebugCommandRegistry commandRegistry = new DebugCommandRegistry();
    DebugVariableRegistry variableRegistry = new DebugVariableRegistry();

    DebugUiElementPool _backing_uiPool = null;

    DebugCommandSet _backing_favoriteCommands = null;

    /// <summary>
    /// A central point to spawn UI elements for populating the debug layover.
    /// </summary>
    protected DebugUiElementPool UIPool => _backing_uiPool
        ?? (_backing_uiPool = new DebugUiElementPool(unusedUiElementParent, uiElementPrefabs));
    

    /// <summary>
    /// A many-to-many grouping of command options to parameter strings that store the option's link-state.
    /// </summary>
    public DebugCommandSet FavoriteCommands => _backing_favoriteCommands
        ?? (_backing_favoriteCommands = DebugCommandSet.LoadOrCreate(favoritesFileName, true));

    /// <summary>
    /// Keyed by the full UI path of a button. A later registration at the same path overwrites the
    /// earlier one.
    /// </summary>
    Dictionary<string, DebugLayoverButton.SetupParams> legacyCommandRegistry = new Dictionary<string, DebugLayoverButton.SetupParams>();

    private DebugCommandRunner _backing_commandRunner = null;

    /// <summary>
    /// True if this layover has already been initialized.
    /// </summary>
    public bool IsInitialized {
        get;
        private set;
    }

    /// <summary>
    /// Initializes all required variables for this layover to be used.
    /// </summary>
    public void Initialize(){
        // Awake already calls this, so an explicit earlier call must not subscribe the handlers
        // twice.
        if (IsInitialized) {
            return;
        }

        // Subscribing here reads EasyDebug, which goes through Navigation and may initialize the
        // whole navigation tree before any group receives its registries.
        EasyDebug.OnUiElementRegistered += RegisterVariableIfGlobal;
        EasyDebug.OnUiElementRegistered += RegisterCommandIfLegacy;

        // Only groups implementing IDebugCommandUser receive the runner and registries. This
        // happens after the handlers are attached, so elements registered later are still
        // captured.
        foreach(IDebugCommandUser commandUserGroup in Navigation.AllUiGroups().OfType<IDebugCommandUser>()) {
            commandUserGroup.AssignRegistries(CommandRunner, commandRegistry, variableRegistry);
        }

        IsInitialized = true;
    }

    /// <summary>
    /// Registers a debug command so that it can be accessed by the console and options like favorites.
    /// </summary>
    public void RegisterCommandDefinition(DebugCommandDefinition commandDefinition, bool addLinkedUiElements) {
        // With addLinkedUiElements the command also gets its button (and argument inputs) at its layover path.
        commandRegistry.RegisterCommand(commandDefinition);
        if (addLinkedUiElements) {
            EasyDebug.AddUiElementsForCommandDefinition(commandDefinition);
        }
    }

    /// <summary>
    /// Registers all commands and variables under a class that are exposed by Debug Commands or Variables.
    /// </summary>
    /// <param name="t">The parent class for the commands and variables being registered.</param>
    /// <param name="variablePath">The parent UI path for the variables, both for layover navigation and variable lookup.</param>
    public void RegisterAllStaticEntriesForClass(Type t, [CanBeNull] string variablePath = null){
        RegisterStaticCommands(t);
        RegisterStaticProperties(variablePath, t);
    }

    /// <summary>
    /// Searches the provided static class for DebugCommand attributes and registers any found commands with the provided settings.
    /// </summary>
    /// <param name="registeredType">All static methods with the Debug Command attribute on this type will be registered if no name override is provided.</param>
    public void RegisterStaticCommands(Type registeredType) {
        MethodInfo[] availableMethods = registeredType.GetMethods();
        foreach (MethodInfo method in availableMethods) {
            // GetMethods with no flags returns public members only, so private static commands are
            // never found.
            if (!method.IsStatic) {
                continue;  // Skip non-static methods.
            }

            DebugCmdAtr cmdAttribute = method.GetCustomAttribute<DebugCmdAtr>();
            if (cmdAttribute == null) {
                continue;  // Skip methods that don't have a command attached to them.
            }

            ReflectedDebugCommand reflectedDefinition = new ReflectedDebugCommand(cmdAttribute.LayoverPath, method);
            // A command with a null or empty layover path is still registered, just flagged as
            // having no UI element.
            bool addUiElement = !string.IsNullOrEmpty(cmdAttribute.LayoverPath);
            RegisterCommandDefinition(reflectedDefinition, addUiElement);
        }
    }
    
    public void RegisterStaticCommands<T>() {
        RegisterStaticCommands(typeof(T));
    }
    
    /// <summary>
    /// Searches the provided static class for DebugToggle, DebugDropdown, DebugSlider, and other variables
    /// then registers any found attributes with the provided settings.
    /// 
    /// T variables must have [DebugVariable] attribute to be exposed by this function.
    /// </summary>
    /// <param name="folderRoot">If specified, all created UI elements will be placed under the given folder directory.</param>
    /// <param name="parentClassType">Odds are that this is in the context of a static class, so you must specify its type to get the properties, otherwise don't specify to use default object type.</param>
    public void RegisterStaticProperties(string folderRoot, Type parentClassType) {
        PropertyInfo[] availableProperties = parentClassType.GetProperties();
        foreach (PropertyInfo prop in availableProperties) {
            MethodInfo propGetter = prop.GetGetMethod();
            MethodInfo propSetter = prop.GetSetMethod();
            // Only read-write properties qualify, so get-only settings are skipped silently.
            if (propGetter == null || propSetter == null) {
                // One or both of the property's methods doesn't exist.
                continue;
            }
            if (!propGetter.IsStatic || !propSetter.IsStatic) {
                // One or both of the property's methods is not static.
                continue;
            }

            // Add the reflected property as a UI element and register its variable interface if that's possible.
            DebugLayoverUiElementSetup uiElementSetup 
                = ReflectedDebugCommand.GetUiElementSetupForStaticProperty(parentClassType.Name, prop);
            
            if (uiElementSetup == null) {
                // No UI element is set up for the property based on its attributes.
                continue;
            }

            // Properties are registered here whatever their scope, unlike
            // RegisterVariableIfGlobal, which only takes Global ones.
            if (uiElementSetup is ISettableVariable adjustable) {
                variableRegistry.RegisterVariable(adjustable);
            }
        }
    }
    
    /// <summary>
    /// Calls to these Conditional methods are removed at the call site unless ENABLE_DEBUG is
    /// defined, so argument expressions are not evaluated either.
    /// </summary>
    [Conditional("ENABLE_DEBUG")]
    [Obsolete("While Action-based commands are still supported, it is preferred that you add debug commands by providing a DebugCommandDefinition inheritor or DelegatedDebugCommand to RegisterCommandDefinition.")]
    public void AddDebugOption(string optionPath, Action action, bool hideLayoverAfterInvoke = true) {
    }

    [Conditional("ENABLE_DEBUG")]
    public void AddDebugOption(DebugCommandDefinition commandDefinition, List<DebugLayoverUiElementSetup> dataProvidingUiElementSetupPackets, bool hideLayoverAfterInvoke = true) {
    }

    [Conditional("ENABLE_DEBUG")]
    public void AddDebugMessage(string messagePath, float height, DebugMessage.GetDefaultMessage defaultMessageGetter, string accessName = "") {
    }

    [Conditional("ENABLE_DEBUG")]
    public void AddDebugTextField(string optionPath, string paramName, Action<string> onSubmitText, DataScope dataScope, Func<string> defaultTextGetter = null, int numOfLines = 1) {
    }

    [Conditional("ENABLE_DEBUG")]
    public void AddDebugSlider(string sliderPath, string paramName, float minVal, float maxVal, bool useWhole, Func<float> defaultValGetter, Action<float> onValueChanged, DataScope dataScope) {
    }

    [Conditional("ENABLE_DEBUG")]
    public void AddDebugToggle(string togglePath, DataScope toggleScope, string paramName, Func<bool> defaultStateGetter, DebugToggle.ToggleValueChanged onToggleChanged) {
    }

    [Conditional("ENABLE_DEBUG")]
    public void AddDebugDropdown(string dropdownPath, string paramName, DataScope dataScope, DebugDropdown.GetDropdownOptions startOptionGetter, Action<int> onValueChanged, Func<int> defaultValueGetter = null) {
    }

    /// <summary>
    /// base.Awake runs first so the singleton instance exists before initialization reads
    /// Navigation.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        if (!IsInitialized) {
            Initialize();
        }
    }

    /// <summary>
    /// Reading EasyDebug during teardown goes through Navigation again and may initialize it if
    /// that never happened.
    /// </summary>
    protected override void OnDestroy() {
        EasyDebug.OnUiElementRegistered -= RegisterVariableIfGlobal;
        EasyDebug.OnUiElementRegistered -= RegisterCommandIfLegacy;
    }

    private void Start() {
        // Starts hidden. This runs after Awake, so initialization has already touched the
        // navigation.
        SetLayoverVisibility(false);
    }

    [Conditional("ENABLE_DEBUG")]
    public void Update() {
        // Both the backtick and the tilde label are checked so either key-up toggles the overlay.
        if (Input.GetKeyUp("`") || Input.GetKeyUp("~")) {
            Toggle();
        }
    }

    /// <summary>
    /// Hiding the canvas alone would leave the group still blocking raycasts, so interactable and
    /// blocksRaycasts follow the same flag.
    /// </summary>
    public void SetLayoverVisibility(bool isVisible) {
        debugLayoverCanvas.enabled = isVisible;
        debugLayoverCanvasGroup.interactable = isVisible;
        debugLayoverCanvasGroup.blocksRaycasts = isVisible;
    }

    public bool IsOpen => debugLayoverCanvas.enabled;

    [Conditional("ENABLE_DEBUG")]
    public void Toggle() {
        bool isOpening = !debugLayoverCanvas.enabled;
        Toggle(isOpening);
    }

    [Conditional("ENABLE_DEBUG")]
    public void Toggle(bool shouldEnable) {
        SetLayoverVisibility(shouldEnable);
        
        // Releasing a focused TMP input field keeps keystrokes from landing in it after the
        // overlay closes or opens.
        if (EventSystem.current != null
            && EventSystem.current.currentSelectedGameObject != null
            && EventSystem.current.currentSelectedGameObject.TryGetComponent(out TMP_InputField inputField)) {
            inputField.ReleaseSelection();
        }

        if (shouldEnable) {
            DebugLayoverScreen activeScreen = Navigation.ActiveScreen;
            // Screens are initialized on first open, not during navigation setup.
            if (!activeScreen.IsInitialized) {
                activeScreen.Initialize(this, UIPool, Navigation);
            }

            if (!activeScreen.IsVisible) {
                activeScreen.Show();
            }
            else {
                // An already visible screen is refreshed rather than shown again.
                activeScreen.Refresh();
            }
        }
        else if (EasyDebug.IsVisible) {
            // Open dropdown panels are closed explicitly so none stays open while the overlay is
            // hidden.
            EasyDebug.ExecuteActionOnUiElementsOfType<DebugDropdown>((dropdown) => dropdown.CloseDropdownPanel());
        }
        
        // Show the persistent elements uniquely as opposed to other layover groups
        navigation.PersistentUi.SetGroupRootVisibility(!shouldEnable);
    }

    void RegisterVariableIfGlobal(DebugLayoverUiElementSetup uiElementSetup, string uiElementFullPath){
        if (uiElementSetup is ISettableVariable setupParamsAdjustable && setupParamsAdjustable.Scope == DataScope.Global) {
            variableRegistry.RegisterVariable(setupParamsAdjustable);
        }
    }

    void RegisterCommandIfLegacy(DebugLayoverUiElementSetup uiElementSetup, string uiElementFullPath){
        // Only buttons not backed by a command definition are kept here, since those cannot be
        // reached through the command registry.
        if (uiElementSetup is DebugLayoverButton.SetupParams {IsBackedByCommandDefinition: false} setupParamsButton) {
            legacyCommandRegistry[uiElementFullPath] = setupParamsButton;
        }
    }

    private DebugLayoverNavigation GetInitializedNavigation(){
        if (navigation.IsInitialized == false) {
            // Returns the partially initialized navigation to callers during setup, so they may
            // see groups that are not initialized yet.
            if (navigation.IsInitializing) {
                // To prevent infinite recursion, don't try to re-initialize the navigation if this function is getting called
                //  during the navigation initialization sequence (due to potential recursive calls to this Navigation property in
                //  a debug UI element's onHideEnd callback, for example).
                return navigation;
            }
            navigation.Initialize(this, UIPool, null);
        }
        return navigation;
    }

    public DebugCommandDefinition.ResultCode RunLegacyCommandAtPath(string path){
        if (legacyCommandRegistry.TryGetValue(path, out DebugLayoverButton.SetupParams buttonParams)) {
            return buttonParams.RunDebugAction(ignoreLegacyCommandRouting: true);
        }
        // An unknown path is logged and reported as a not-found result code rather than thrown.
        UnityEngine.Debug.LogError($"No legacy command registered at path: {path}");
        return DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND;
    }

    public void RunConsoleCommand(string commandName, params CommandArgument[] arguments){
        RunConsoleCommand(commandName, arguments.AsEnumerable());
    }

    public void RunConsoleCommand(string commandName, IEnumerable<CommandArgument> arguments){
        DebugConsole.RunCommand(commandName, arguments);
    }
    
    /// <summary>
    /// Invokes the provided periodic action on a delay loop until the UI group has been destroyed.
    /// This coroutine will still run if the object is hidden.
    /// </summary>
    /// <param name="invokeDelaySeconds">The delay to wait between each invocation of the periodic action.</param>
    /// <param name="periodicAction">The periodic action to invoke for as long as the UI group is alive.</param>
    /// <typeparam name="T">The UI group type on which to invoke the coroutine.</typeparam>
    public static void InvokePeriodicallyOnUiGroup<T>(T uiGroup, float invokeDelaySeconds, Action<T> periodicAction) where T : DebugLayoverUiGroup {
        uiGroup.StartCoroutine(PeriodicInvokeRoutine(uiGroup, invokeDelaySeconds, periodicAction));
    }

    /// <summary>
    /// The action runs once immediately, then after each delay. A single WaitForSeconds is reused
    /// for every wait.
    /// </summary>
    private static IEnumerator PeriodicInvokeRoutine<T>(T uiGroup, float invokeDelaySeconds, Action<T> periodicAction) where T : DebugLayoverUiGroup {
        if (periodicAction == null) {
            UnityEngine.Debug.LogWarning("A null periodicAction was provided to PeriodicInvokeRoutine. As a result, " +
                             "the periodic invocation will be ignored.");
            yield break;
        }

        WaitForSeconds waitForElapsedDelay = new WaitForSeconds(invokeDelaySeconds);
        // Unity's overloaded bool on Object turns false once the group is destroyed, which ends
        // the loop. Because the coroutine runs on uiGroup, it also stops when that object is
        // disabled.
        while (uiGroup) {
            periodicAction.Invoke(uiGroup);
            yield return waitForElapsedDelay;
        }
    }
}

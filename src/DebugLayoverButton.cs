/*
 * A debug menu button that runs either a DebugCommandDefinition through a DebugCommandRunner or a
 * plain legacy Action. Its SetupParams holds the chosen action plus the setup packets of any
 * argument-input elements, and RunDebugAction decides how a click is carried out. The
 * MonoBehaviour shows the kind of button, its context validity, and an expand control that shows
 * or hides the spawned argument inputs. Legacy routing is a switch persisted in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebugUi.Impl;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class DebugLayoverButton : DebugLayoverUiElement<DebugLayoverButton.SetupParams>
{
    public class SetupParams : DebugLayoverUiElementSetup<DebugLayoverButton>
    {
        public static readonly string LegacyRoutingPlayerPrefKey = "EnableLegacyCommandRouting";
        
        private Action                                    DebugAction              = null;
        private DebugCommandDefinition                    storedCommand            = null;
        private IEnumerable<DebugLayoverUiElementSetup>   uiElementArgumentSetupPackets;

        private DebugCommandRunner                        commandRunner;
        public  bool                                      HideLayoverOnClick;
        public bool AreArgumentProvidersVisible = true;
        public static bool                                EnableLegacyCommandRouting
        {
            // An unset key reads as 1, so legacy routing stays on until something stores false.
            // The setter persists the choice across sessions.
            get => PlayerPrefs.GetInt(key: LegacyRoutingPlayerPrefKey, defaultValue: 1) == 1;
            set => PlayerPrefs.SetInt(key: LegacyRoutingPlayerPrefKey, value ? 1 : 0);
        }

        public static DebugLayoverButton.SetupParams CreateForUtil(string label, Action onClick)
        {
            // Builds a legacy button with no runner, so RunDebugAction always invokes onClick
            // directly. hideLayoverOnClick is off.
            return new DebugLayoverButton.SetupParams(displayName: label, accessName: "", debugAction: onClick, debugCommandRunner: null, hideLayoverOnClick: false);
        }
        
        /// <summary>
        /// Used only for Util commands as none of the newer, more sophisticated, command features are avilable.
        /// Instead this mimics the old createNewButton() function.
        /// </summary>
        [Obsolete("Legacy buttons should not be used except for debug utility buttons. If you get this error message (not a warning), fix the command registry to use a DebugCommandDefinition which will also properly refresh context-based buttons and clean up the code.")]
        public SetupParams(string displayName, string accessName, Action debugAction, [CanBeNull] DebugCommandRunner debugCommandRunner, bool hideLayoverOnClick = true):base(displayName, accessName)
        {
            storedCommand = null;
            DebugAction = debugAction;
            commandRunner = debugCommandRunner;
            HideLayoverOnClick = hideLayoverOnClick;
        }

        /// <summary>
        /// The command's Name serves as both the display name and the access name.
        /// </summary>
        public SetupParams(DebugCommandDefinition commandDef, IEnumerable<DebugLayoverUiElementSetup> argumentUiSetupPackets, DebugCommandRunner debugCommandRunner, bool hideLayoverOnClick = true):base(commandDef.Name, commandDef.Name)
        {
            storedCommand = commandDef;
            uiElementArgumentSetupPackets = argumentUiSetupPackets;
            commandRunner = debugCommandRunner;
            HideLayoverOnClick = hideLayoverOnClick;
        }

        public bool IsLegacyCommand => storedCommand == null;

        public bool IsBackedByCommandDefinition => storedCommand != null;

        /// <summary>
        /// True only when a packet list exists and at least one packet implements
        /// IDebugCommandArgumentProvider.
        /// </summary>
        public bool HasArgProviders => uiElementArgumentSetupPackets == null ? false :ArgProviderInterfaces.Any();

        public override string GetDescription()
        {
            string cmdType = IsLegacyCommand ? "[LegacyCmd]" : "[CmdDef]";
            return cmdType + " " + DisplayName;
        }

        private IEnumerable<IDebugCommandArgumentProvider> ArgProviderInterfaces
        {
            get
            {
                // Filters lazily each time it is enumerated. Packets that are not argument
                // providers, nulls included, fail the pattern test and are skipped.
                if (uiElementArgumentSetupPackets == null) yield break;
                
                foreach (var setupPacket in uiElementArgumentSetupPackets)
                {
                    if (setupPacket is IDebugCommandArgumentProvider provider)
                        yield return provider;
                }
            }
        }

        public IEnumerable<DebugLayoverUiElement> ActiveArgProviderUiElements
        {
            get
            {
                if (uiElementArgumentSetupPackets == null) yield break;
                
                foreach (var setupPacket in uiElementArgumentSetupPackets)
                {
                    if(setupPacket == null) continue;
                    
                    // Unity's bool conversion skips packets whose element was never spawned or has
                    // since been destroyed.
                    if (setupPacket.SpawnedElement)
                        yield return setupPacket.SpawnedElement;
                }
            }
        }
        
        public DebugCommandDefinition BackingCommandDefinition => storedCommand;

        public IEnumerable<DebugLayoverUiElementSetup> ArgumentInputUiSetupPackets => uiElementArgumentSetupPackets;

        public override void RenderToEditorPanel(IEasyDebugEditorPanelRenderer ezDebugEditor)
        {
            if (GUILayout.Button(DisplayName))
            {
                // Command-definition buttons pass true, but their path ignores the flag. Legacy
                // buttons pass false, so this behaves like a normal click.
                RunDebugAction(ignoreLegacyCommandRouting: !IsLegacyCommand);
            }
        }

        public DebugCommandDefinition.ResultCode RunDebugAction(bool ignoreLegacyCommandRouting = false)
        {
            if (storedCommand != null)
            {
                // The providers are passed as a lazy sequence. Input packets flagged
                // ShouldResetAfterUse are reset only after the run, so the command still receives
                // their values.
                var result = commandRunner.RunCommand(storedCommand, ArgProviderInterfaces);

                var inputSetterUis = ArgumentInputUiSetupPackets.OfType<ISettableVariable>()
                    .Where(v => v.ShouldResetAfterUse);
                foreach (var inputSetter in inputSetterUis)
                {
                    inputSetter.Reset();
                }
                
                return result;
            }

            if (DebugAction != null)
            {
                // A legacy action runs directly in three cases: routing is switched off, the
                // caller opts out, or no runner exists to route through.
                if (!EnableLegacyCommandRouting || ignoreLegacyCommandRouting || commandRunner == null)
                {
                    DebugAction.Invoke();
                    return DebugCommandDefinition.ResultCode.SUCCESS;
                }

                // Otherwise the action is reached indirectly. The runner runs RunLegacyCommand by
                // name, with this button's AccessName as its path argument.
                CommandArgument arg = DebugConsoleScreen.RunLegacyCommand.CommandPathParam.ToArg(valueToRun: this.AccessName);
                return commandRunner.RunCommandByName(DebugConsoleScreen.RunLegacyCommand.CommandName, arg);
            }

            // Reached only when both the definition and the action are null, which the legacy
            // constructor allows if it is passed a null Action.
            Debug.LogError("Somehow a DebugLayoverButton (displayName:"+this.DisplayName+", accessName:"+this.AccessName+") was set up with neither a CommandDef nor a legacy Action, as both are null.");
            return DebugCommandDefinition.ResultCode.FAILURE_COMMAND_NOT_FOUND;
        }

    }

    #region SerializedFields
    [SerializeField] GameObject               commandDefIndicator;
    [SerializeField] MaskableGraphic          commandDefValidityGraphic;
    [SerializeField] GameObject               dataProviderToggleButton;
    
    [SerializeField] GameObject               dataProviderExpandIcon;
    [SerializeField] GameObject               dataProviderCollapseIcon;
    
    [SerializeField] Button                   backingButton;
    #endregion

    protected override void CustomSetup(DebugLayoverButton.SetupParams uiSetup)
    {
        bool isCmdDefBacking = uiSetup.IsBackedByCommandDefinition;
        commandDefIndicator.SetActive(isCmdDefBacking);
        // The expand control appears only for command-definition buttons that have at least one
        // argument provider.
        dataProviderToggleButton.SetActive( isCmdDefBacking && uiSetup.HasArgProviders );
        RefreshValidity();
    }

    public void RefreshValidity()
    {
        // Does nothing before Setup or after Cleanup.
        if (!IsInitialized) return;
        
        if (!typedSetupData.IsBackedByCommandDefinition)
        {
            // Legacy buttons have no context to check, so they stay clickable and the validity
            // graphic is left unchanged.
            backingButton.interactable = true;
            return;
        }
        
        bool isCommandContextValid = typedSetupData.BackingCommandDefinition.IsContextValid;
        backingButton.interactable = isCommandContextValid;
        // Green for a valid context, red otherwise, matching whether the button can be clicked.
        commandDefValidityGraphic.color = isCommandContextValid ? Color.green : Color.red;
    }

    protected override void CustomCleanup()
    {
        return;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnClick()
    {
        if (typedSetupData == null) return;

        // Uses the default argument, so the legacy routing switch decides how legacy actions run.
        typedSetupData.RunDebugAction();
    }

    public void ToggleDataProviderUiVisibility()
    {
        if (typedSetupData == null) return;
        if(!typedSetupData.IsBackedByCommandDefinition) return;

        // The visibility flag lives on the setup packet, so it stays with the packet when the
        // element is set up again from it.
        bool shouldBeVisible = !typedSetupData.AreArgumentProvidersVisible;
        typedSetupData.AreArgumentProvidersVisible = shouldBeVisible;

        // The expand icon shows while the inputs are hidden, and the collapse icon shows while
        // they are visible.
        dataProviderExpandIcon.gameObject.SetActive(!shouldBeVisible);
        dataProviderCollapseIcon.gameObject.SetActive(shouldBeVisible);

        foreach (var activeArgUiElement in typedSetupData.ActiveArgProviderUiElements)
        {
            activeArgUiElement.gameObject.SetActive(shouldBeVisible);
        }
    }
}

/*
 * Base for argument inputs that turn a GUI edit into a cached value and a command argument, and,
 * for global variables, a console history entry. Subclasses supply the string Value and may
 * override normalising and display. The setup packet, reached through SetterInterface, holds the
 * cached value and the change callback. Setup also indents local-scope inputs as sub-elements.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Base for argument inputs: a GUI change normalises, updates the display, caches, then maybe fires
/// callbacks.
/// </summary>
public abstract class DebugLayoverDataEntryUiElement<TSetup, TOutput>: DebugLayoverUiElement<TSetup>, IDebugCommandArgumentProvider 
    where TSetup: DebugLayoverUiElementSetup, IDebugCommandArgumentProvider, ISettableVariable
{
    #region Serialized Fields
    [SerializeField]
    private float indentDistance = 75f;
    [Header("SubElement Indent Controls")]
    [SerializeField]
    private RectTransform             marginAdjustmentRect;
    [SerializeField]
    private GameObject                subElementIndicator;

    #endregion
    
    #region Exposed Members
    public abstract string Value { get; }

    public System.Type ValueType => typeof(TOutput);
    /// <summary>
    /// Null when the setup packet doesn't implement IDataModifyingUiElement for this output type,
    /// which is why every use is null-conditional.
    /// </summary>
    protected IDataModifyingUiElement<TOutput> SetterInterface => CachedSetupData as IDataModifyingUiElement<TOutput>;

    public void OnValueChangedInGui(TOutput newValue)
    {
        newValue = NormalizeModifiedValue(newValue);
        UpdateValueDisplay(newValue);
        SetterInterface?.UpdateCachedValue(newValue);

        if (SetterInterface?.ShouldInvokeValueChangedCallback ?? false)
        {
            // Only global-scope values whose group is an IDebugCommandUser get a set-variable
            // history entry, and it is added before the callback runs.
            if (GetVariableScope() == DataScope.Global && linkedGroup is IDebugCommandUser commandUser)
                InjectSetVariableCommandHistory(commandUser);

            SetterInterface?.InvokeValueChangedCallback(newValue);
        }
    }

    protected virtual TOutput NormalizeModifiedValue(TOutput newValue)
    {
        return newValue;
    }

    protected virtual void UpdateValueDisplay(TOutput newValue)
    {
        return;
    }

    private void InjectSetVariableCommandHistory(IDebugCommandUser commandUser)
    {
        if (    commandUser.CommandRegistry != null &&
                commandUser.CommandRunner != null && 
                commandUser.CommandRegistry.TryGetCommand(DebugConsoleScreen.SetVariableCommand.CommandName, out var cmdDef))
        {
            // The entry uses AccessName and the subclass's current Value string, not newValue. It
            // is skipped silently when the registry, the runner or the set-variable command is
            // missing.
            commandUser.CommandRunner.InjectHistoryEntry(cmdDef, DebugConsoleScreen.SetVariableCommand.CreateExternalSetArguments(AccessName, Value));
        }
    }

    public CommandArgument ToArgument => new CommandArgument(AccessName, Value);

    public object ToReflectedMethodInput(System.Type t)
    {
        return ToArgument.ToReflectedMethodInput(t);
    }
    #endregion

    #region Scope Handlers
    public DataScope GetVariableScope()
    {
        return typedSetupData.Scope;
    }

    protected override void SetupLayout(TSetup setupPacket)
    {
        base.SetupLayout(setupPacket);
        // Runs after CustomSetup, because the base Setup calls SetupLayout last.
        SetMarginsBasedOnScope();
    }

    private void SetMarginsBasedOnScope()
    {
        ShowIndent(isSubElement: GetVariableScope() == DataScope.Local);
    }

    private void ShowIndent(bool isSubElement)
    {
        if (marginAdjustmentRect)
        {
            marginAdjustmentRect.SetPivotX(  isSubElement ? 1    : 0.5f);
            // Local-scope inputs take pivot x 1 and a size delta x of minus indentDistance, 75 by
            // default. Abs keeps a negative serialized distance from widening the element.
            marginAdjustmentRect.SetSizeDeltaX( isSubElement ? -Mathf.Abs(indentDistance) : 0);
        }

        if (subElementIndicator)
        {
            subElementIndicator.SetActive(isSubElement);
        }
    }
    #endregion
}

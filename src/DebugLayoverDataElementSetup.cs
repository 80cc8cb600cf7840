// The game's own debug overlay: the model of an input row holding a value that can be set, reset and given as a command argument.
using System;
using System.Globalization;

public abstract class DebugLayoverDataElementSetup<TElement, TData> : DebugLayoverUiElementSetup<TElement>,
    IDebugCommandArgumentProvider, ISettableVariable, IDataModifyingUiElement<TData>
    where TElement : DebugLayoverUiElement
{
    private readonly Action<TData> onValueChanged;
    private readonly Func<TData> startValueGetter;

    protected DebugLayoverDataElementSetup(string name, string accessName, DataScope scope, Action<TData> onValueChanged,
        Func<TData> startValueGetter, bool resetAfterUse) : base(name, accessName)
    {
        Scope = scope;
        this.onValueChanged = onValueChanged;
        this.startValueGetter = startValueGetter;
        ShouldResetAfterUse = resetAfterUse;
        CurrentValue = startValueGetter != null ? startValueGetter() : default;
    }

    public TData CurrentValue { get; private set; }

    public DataScope Scope { get; }

    public Type DataType => typeof(TData);

    public bool ShouldResetAfterUse { get; }

    public string Value => CurrentValue is IFormattable formattable
        ? formattable.ToString(null, CultureInfo.InvariantCulture)
        : CurrentValue?.ToString() ?? string.Empty;

    public CommandArgument ToArgument => new CommandArgument(AccessName, Value);

    public object ToReflectedMethodInput(Type t) => ToArgument.ToReflectedMethodInput(t);

    public bool ShouldInvokeValueChangedCallback => onValueChanged != null;

    protected abstract bool TryParseValue(string s, out TData parsedValue);

    public void UpdateCachedValue(TData newData)
    {
        CurrentValue = newData;
    }

    public void InvokeValueChangedCallback(TData newData)
    {
        onValueChanged?.Invoke(newData);
    }

    /// <summary>
    /// Sets the value from text as if it were entered in the row: the callback runs and a spawned row shows it.
    /// </summary>
    public void SetValueByParse(string varString)
    {
        if (!TryParseValue(varString, out TData parsed))
        {
            UnityEngine.Debug.LogWarning($"'{varString}' can't be read as a {typeof(TData).Name} for {AccessName}.");
            return;
        }

        UpdateCachedValue(parsed);
        InvokeValueChangedCallback(parsed);
        if (SpawnedElement)
        {
            SpawnedElement.RefreshWithCachedSetupData();
        }
    }

    /// <summary>
    /// Back to the start value.
    /// </summary>
    public void Reset()
    {
        UpdateCaches();
        if (SpawnedElement)
        {
            SpawnedElement.RefreshWithCachedSetupData();
        }
    }

    protected override void UpdateCaches()
    {
        base.UpdateCaches();
        CurrentValue = startValueGetter != null ? startValueGetter() : default;
    }
}

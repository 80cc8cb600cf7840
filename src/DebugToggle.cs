// The game's own debug overlay: an on/off input row.
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugToggle : DebugLayoverDataEntryUiElement<DebugToggle.SetupParams, bool>
{
    public delegate void ToggleValueChanged(bool isOn);

    public class SetupParams : DebugLayoverDataElementSetup<DebugToggle, bool>
    {
        public SetupParams(string name, string accessName, DataScope scope, Func<bool> startValueGetter,
            Action<bool> onValueChanged, bool resetAfterUse = false)
            : base(name, accessName, scope, onValueChanged, startValueGetter, resetAfterUse)
        {
        }

        protected override bool TryParseValue(string s, out bool parsedValue)
        {
            // Accepts true or false in any case; otherwise 1 means on and 0 off, and any other
            // text fails with the value false.
            if (bool.TryParse(s, out parsedValue)) return true;
            parsedValue = s == "1";
            return s == "1" || s == "0";
        }
    }

    [SerializeField] private Toggle toggle;

    private void Awake()
    {
        // Each user flip is forwarded to the model; the setup and cleanup writes below bypass this
        // listener by not notifying.
        if (toggle) toggle.onValueChanged.AddListener(OnValueChangedInGui);
    }

    protected override void CustomSetup(SetupParams uiSetup)
    {
        toggle.SetIsOnWithoutNotify(uiSetup.CurrentValue);
    }

    protected override void CustomCleanup()
    {
        // A recycled toggle starts off until its next model sets it.
        toggle.SetIsOnWithoutNotify(false);
    }

    /// <summary>
    /// Gives True or False, which the parser above reads back.
    /// </summary>
    public override string Value => toggle.isOn.ToString();
}

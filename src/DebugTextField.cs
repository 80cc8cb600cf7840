// The game's own debug overlay: a text input row whose submitted text is its value.
using System;
using TMPro;
using UnityEngine;

public class DebugTextField : DebugLayoverDataEntryUiElement<DebugTextField.SetupParams, string>
{
    public class SetupParams : DebugLayoverDataElementSetup<DebugTextField, string>
    {
        public SetupParams(string name, string accessName, DataScope scope, Action<string> onSubmitText,
            Func<string> defaultTextGetter, int numOfLines = 1, bool resetAfterUse = false)
            : base(name, accessName, scope, onSubmitText, defaultTextGetter, resetAfterUse)
        {
            NumberOfLines = numOfLines;
        }

        public int NumberOfLines { get; }

        protected override bool TryParseValue(string s, out string parsedValue)
        {
            // Any text is accepted and null is stored as an empty string, so SetValueByParse never
            // rejects input for this row.
            parsedValue = s ?? string.Empty;
            return true;
        }
    }

    [SerializeField] protected TMP_InputField inputField;

    private void Awake()
    {
        // Listens to submit only, so editing the text alone does not reach the model.
        if (inputField) inputField.onSubmit.AddListener(OnValueChangedInGui);
    }

    protected override void CustomSetup(SetupParams uiSetup)
    {
        // Writing without notify keeps setting up or reusing a row from raising the field's change
        // events.
        inputField.SetTextWithoutNotify(uiSetup.CurrentValue ?? string.Empty);
    }

    protected override void CustomCleanup()
    {
        inputField.SetTextWithoutNotify(string.Empty);
    }

    /// <summary>
    /// Reads the live field text, which can differ from the model's value until it is submitted.
    /// </summary>
    public override string Value => inputField.text;
}

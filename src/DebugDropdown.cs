/*
 * A debug-layover entry whose value is the selected index of a TMP dropdown. Its setup packet
 * holds a delegate that supplies the option labels. CustomSetup rebuilds the dropdown's options
 * from that delegate and selects the packet's current value, and CustomCleanup clears the options
 * and listeners. TryParseValue turns text input into an index, and Value reports the index back as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class DebugDropdown : DebugLayoverDataEntryUiElement<DebugDropdown.SetupParams, int>
{
    [SerializeField, RequiredDecorator("Dropdown functionality provided by TMP")]
    private TMP_Dropdown dropdown;

    public delegate IEnumerable<string> GetDropdownOptions();
    
    public class SetupParams : DebugLayoverDataElementSetup<DebugDropdown, int>
    {
        public GetDropdownOptions dropdownOptionGetter;
        private string[] cachedOptions;
        public SetupParams(string name, string accessName, DataScope scope, GetDropdownOptions dropdownOptionGetter, Action<int> onValueChanged = null, Func<int> startingValueGetter = null, bool resetAfterUse = false) 
            : base(name, accessName, scope, onValueChanged, startingValueGetter, resetAfterUse)
        {
            this.dropdownOptionGetter = dropdownOptionGetter;
        }

        /// <summary>
        /// Numeric text is taken as an index directly. Any other text is matched exactly and
        /// case-sensitively against labels from a fresh call to the option getter, and the position
        /// of the first match is used. With options Low and High, "1" and "High" both give 1, while
        /// "high" fails.
        /// </summary>
        protected override bool TryParseValue(string s, out int parsedOutput)
        {
            if (int.TryParse(s, out parsedOutput))
            {
                return true;
            }

            var allOptions = dropdownOptionGetter.Invoke();
            var currentOptionIdx = 0;
            foreach (var option in allOptions)
            {
                if (s.Equals(option))
                {
                    parsedOutput = currentOptionIdx;
                    return true;
                }

                currentOptionIdx += 1;
            }
            
            return false;
        }

        protected override void UpdateCaches()
        {
            base.UpdateCaches();
            cachedOptions = dropdownOptionGetter.Invoke().ToArray();
        }
    }

    public void CloseDropdownPanel()
    {
        dropdown.Hide();
    }
    
    protected override void CustomSetup(SetupParams setupParams)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(setupParams.dropdownOptionGetter.Invoke().ToList());
        // Setting the value without notify keeps the initial selection from firing change
        // listeners, and RefreshShownValue then updates the caption.
        dropdown.SetValueWithoutNotify(setupParams.CurrentValue);
        dropdown.RefreshShownValue();
    }

    protected override int NormalizeModifiedValue(int newValue)
    {
        return newValue;
    }

    protected override void UpdateValueDisplay(int newValue)
    {
    }

    protected override void CustomCleanup()
    {
        dropdown.ClearOptions();
        dropdown.onValueChanged.RemoveAllListeners();
    }

    public override string Value => dropdown.value.ToString();
}

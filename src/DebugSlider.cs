/*
 * A slider input for float arguments. Its packet carries the range, the whole-number mode and
 * whether the callback waits for the handle's release, and setup copies these onto the required
 * Slider. OnValueChangedOnSliderRelease feeds a changed value into the shared data-entry path.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

[RequireComponent(typeof(Slider))]
public class DebugSlider : DebugLayoverDataEntryUiElement<DebugSlider.SetupParams, float>
{
    public class SetupParams : DebugLayoverDataElementSetup<DebugSlider, float>
    {
        public SetupParams(string name,
                           string accessName,
                           float minVal,
                           float maxVal,
                           bool useWhole,
                           System.Func<float> startValueGetter,
                           DataScope scope, 
                           System.Action<float> onValueChanged = null, 
                           bool invokeOnlyOnHandleRelease = true,
                           bool resetAfterUse = false)
            : base(name, accessName, scope, onValueChanged, startValueGetter, resetAfterUse)
        {
            MinVal                      = minVal;
            MaxVal                      = maxVal;
            UseWholeNumbers             = useWhole;
            InvokeOnlyOnHandleRelease   = invokeOnlyOnHandleRelease;
        }

        public float MinVal        { get; private set; }
        public float MaxVal        { get; private set; }
        /// <summary>
        /// Rounded with Mathf.RoundToInt, so a MinVal of 2.6 gives 3.
        /// </summary>
        public int   MinWholeVal   => Mathf.RoundToInt(MinVal);
        public int   MaxWholeVal   => Mathf.RoundToInt(MaxVal);
        public int   CurrentWholeVal=> Mathf.RoundToInt(CurrentValue);

        public bool  UseWholeNumbers {get;}

        public bool  InvokeOnlyOnHandleRelease  { get; private set; }

        protected override bool TryParseValue(string s, out float parsedVal)
        {
            return float.TryParse(s, out parsedVal);
        }

        public void UpdateRange(int min, int max)
        {
            // Reversed bounds are swapped, so UpdateRange(10, 2) stores 2 and 10. Only the packet
            // changes, and the slider picks up the range at its next Setup.
            int minVal = Mathf.Min(min, max);
            int maxVal = Mathf.Max(min, max);
            MinVal = minVal;
            MaxVal = maxVal;
        }
    }

    #region ComponentReferences
    private Slider mySlider_backing = null;
    [FormerlySerializedAs("output")] public   TextMeshProUGUI valueDisplay;
    #endregion

    #region UI Tracking
    private bool wasValueChangedOnRelease = false;
    #endregion
    
    private  Slider              MySlider
    {
        get
        {
            // Fetches the Slider once and caches it; RequireComponent keeps one on the object.
            if (!mySlider_backing) return mySlider_backing = GetComponent<Slider>();
            
            return mySlider_backing;
        }
    }



    public void OnValueChangedOnSliderRelease(float newValue)
    {
        // The flag is true only while this call runs.
        this.wasValueChangedOnRelease = true;
        OnValueChangedInGui(newValue);
        this.wasValueChangedOnRelease = false;
    }
    
    
    protected override void CustomSetup(SetupParams setupParams)
    {
        // The range is widened first because a Slider clamps to its current bounds. With an old
        // range of 0 to 1, setting 5 for a new range of 0 to 10 would stick at 1.
        MySlider.minValue = float.MinValue;
        MySlider.maxValue = float.MaxValue;
        // Clamped to the packet range and rounded in whole-number mode, so 7.6 with a range of 0
        // to 5 becomes 5.
        float val = Mathf.Clamp(setupParams.CurrentValue, setupParams.MinVal, setupParams.MaxVal);
        if (setupParams.UseWholeNumbers) val = Mathf.Round(val);
        
        MySlider.SetValueWithoutNotify(val);

        MySlider.minValue = setupParams.MinVal;
        MySlider.maxValue = setupParams.MaxVal;
        MySlider.wholeNumbers = setupParams.UseWholeNumbers;
        UpdateValueDisplay(MySlider.value);
    }

    protected override void UpdateValueDisplay(float newValue)
    {
        valueDisplay.text = newValue.ToString();
    }

    /// <summary>
    /// Leaves the slider with a one-unit range, its value at the lower bound, and placeholder text.
    /// </summary>
    protected override void CustomCleanup()
    {
        float fuckedVal = -999;
        MySlider.minValue = fuckedVal;
        MySlider.maxValue = (fuckedVal + 1);
        MySlider.value    = fuckedVal;
        valueDisplay.text = "UNINITIALIZED";
    }

    /// <summary>
    /// Formatted to four decimals, so 2.5 becomes "2.5000". The on-screen text uses the default
    /// ToString, so it can differ from this value.
    /// </summary>
    public override string Value => MySlider.value.ToString("0.0000");
}

using System;
using UnityEngine;

/// <summary>
/// A slider with a min and max range. Includes both an integer and a float type.
///
/// Attach to either a field or a property for reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SliderAtr : Attribute {
	/// <summary>
	///	Gets the default range around a value.
	/// </summary>
	private static readonly int defaultSpanRange = 50; 
	
	/// <summary>
	/// Gets a vector of 2 with a default span around a number.
	/// </summary>
	public static Vector2 DefaultSpan(int currentValue) => new Vector2(currentValue - defaultSpanRange, currentValue + defaultSpanRange);
	
	/// <summary>
	/// Gets a vector array stored as the sliders range.
	/// </summary>
	public Vector2 RangeAsVector => new Vector2(Min, Max);
	
	/// <summary>
	/// Gets a float value as the minimum amount for the ranged slider.
	/// </summary>
	public float Min { get; }

	/// <summary>
	/// Gets a float value as the maximum amount for the ranged slider.
	/// </summary>
	public float Max { get; }

	/// <summary>
	/// Gets a bool value for whether or not it should use whole (integer) numbers.
	/// </summary>
	public bool UseWholeNumbers { get; }

	/// <summary>
	/// Slider attribute that is ranged between two integer values.
	///
	/// Min: Minimum value of the slider.
	/// Max: Maximum value of the slider.
	/// </summary>
	public SliderAtr(int min, int max) {
		// Integer bounds are kept as floats, and UseWholeNumbers asks the slider to snap to
		// integers.
		Min = min;
		Max = max;
		UseWholeNumbers = true;
	}

	/// <summary>
	/// Slider attribute that is ranged between two float values.
	/// 
	/// Min: Minimum value of the slider.
	/// Max: Maximum value of the slider.
	/// </summary>
	public SliderAtr(float min, float max) {
		// Float bounds allow fractional values. Min is not checked against Max in either
		// constructor.
		Min = min;
		Max = max;
		UseWholeNumbers = false;
	}
}

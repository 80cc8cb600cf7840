// The game's own debug console: a named, typed command parameter with its input constraints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds a name and a Constraints, and branches on ParamType throughout: bool is a toggle, float a
/// slider, int a dropdown index, and any other type free text.
/// </summary>
public class ParamDefinition
{
    /// <summary>
    /// What a parameter accepts: its value type, whether it must be given, and the slider range or dropdown options.
    /// </summary>
    public class Constraints
    {
        public Type ParamType { get; }
        public bool IsRequired { get; }
        public Vector2 Range { get; }
        public bool UseWholeNumbers { get; }
        public IEnumerable<string> Options { get; }

        /// <summary>
        /// For types with neither range nor options: the range is zero, whole numbers is off and
        /// the options are empty.
        /// </summary>
        public Constraints(Type paramType, bool isRequired)
            : this(paramType, Vector2.zero, false, null, isRequired)
        {
        }

        /// <summary>
        /// Range stays zero; only the options matter for a dropdown.
        /// </summary>
        public Constraints(Type paramType, IEnumerable<string> options, bool isRequired)
            : this(paramType, Vector2.zero, true, options, isRequired)
        {
        }

        public Constraints(Type paramType, Vector2 range, bool useWholeNumbers, bool isRequired)
            : this(paramType, range, useWholeNumbers, null, isRequired)
        {
        }

        private Constraints(Type paramType, Vector2 range, bool useWholeNumbers, IEnumerable<string> options, bool isRequired)
        {
            ParamType = paramType;
            Range = range;
            UseWholeNumbers = useWholeNumbers;
            // Options is never null, so Any, Join and ToList below work without a check.
            Options = options ?? Enumerable.Empty<string>();
            IsRequired = isRequired;
        }

        public static Constraints ForString(bool isRequired = true) => new Constraints(typeof(string), isRequired);

        public static Constraints ForToggle(bool isRequired = true) => new Constraints(typeof(bool), isRequired);

        /// <summary>
        /// Unlike the other factories, a slider defaults to optional.
        /// </summary>
        public static Constraints ForSlider(Vector2 range, bool useWholeNumbers = false, bool isRequired = false)
            => new Constraints(typeof(float), range, useWholeNumbers, isRequired);

        /// <summary>
        /// Typed int because the value handed over is an option's index.
        /// </summary>
        public static Constraints ForDropdown(IEnumerable<string> options, bool isRequired = true)
            => new Constraints(typeof(int), options, isRequired);
    }

    private readonly Constraints constraints;

    public ParamDefinition(string name, Constraints constraints)
    {
        Name = name;
        this.constraints = constraints;
    }

    public string Name { get; }

    public Type ParamType => constraints.ParamType;

    public bool IsRequired => constraints.IsRequired;

    public string GetDescription
    {
        get
        {
            // Example: ForSlider(new Vector2(0, 10), true) named "speed" gives "speed (Single
            // 0..10 whole, optional)", since float's type name is Single.
            string detail = ParamType.Name;
            if (ParamType == typeof(float))
            {
                detail += $" {constraints.Range.x}..{constraints.Range.y}" + (constraints.UseWholeNumbers ? " whole" : "");
            }
            else if (ParamType == typeof(int) && constraints.Options.Any())
            {
                detail += " [" + string.Join("|", constraints.Options) + "]";
            }
            return $"{Name} ({detail}{(IsRequired ? "" : ", optional")})";
        }
    }

    /// <summary>
    /// The value is passed as given; nothing here parses or checks it.
    /// </summary>
    public CommandArgument ToArg(string valueToRun) => new CommandArgument(Name, valueToRun);

    /// <summary>
    /// The input row that provides this parameter's argument under a command's button.
    /// </summary>
    public DebugLayoverUiElementSetup ToUiSetup()
    {
        if (ParamType == typeof(bool))
        {
            // Rows start at their default values: the toggle off, the slider at its lower bound,
            // the text field empty.
            return new DebugToggle.SetupParams(Name, Name, DataScope.Local, () => false, null);
        }
        if (ParamType == typeof(float))
        {
            return new DebugSlider.SetupParams(Name, Name, constraints.Range.x, constraints.Range.y, constraints.UseWholeNumbers,
                () => constraints.Range.x, DataScope.Local);
        }
        if (ParamType == typeof(int))
        {
            return new DebugDropdown.SetupParams(Name, Name, DataScope.Local, () => constraints.Options);
        }
        // Strings and any other unhandled type get a text field.
        return new DebugTextField.SetupParams(Name, Name, DataScope.Local, null, () => "");
    }

    internal bool CanParse(string value)
    {
        // Only the format is checked: a float outside the slider range still passes, and types
        // other than bool, float or int accept any string.
        if (ParamType == typeof(bool)) return TryParseBool(value, out _);
        if (ParamType == typeof(float)) return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        if (ParamType == typeof(int)) return TryParseInt(value, out _);
        return true;
    }

    /// <summary>
    /// A number, or one of the dropdown options (its index).
    /// </summary>
    internal int ParseInt(string value)
    {
        if (TryParseInt(value, out int result)) return result;
        throw new ArgumentException($"'{value}' is not a value of parameter {Name}");
    }

    private bool TryParseInt(string value, out int result)
    {
        // A number is tried first, so with options ["2", "5"] the input "5" gives 5, not the index
        // 1.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return true;
        // Exact, case-sensitive match: with options ["low", "high"], "high" gives 1, while "High"
        // gives -1 and fails.
        result = constraints.Options.ToList().IndexOf(value);
        return result >= 0;
    }

    internal static bool ParseBool(string value)
    {
        if (TryParseBool(value, out bool result)) return result;
        throw new ArgumentException($"'{value}' is not a bool");
    }

    private static bool TryParseBool(string value, out bool result)
    {
        // bool.TryParse takes "true" and "false" in any letter case; "1" and "0" are accepted as
        // well, and anything else, such as "yes", fails.
        if (bool.TryParse(value, out result)) return true;
        if (value == "1") { result = true; return true; }
        if (value == "0") { result = false; return true; }
        return false;
    }
}

// The game's own debug console: one named argument value given to a command.
using System;
using System.Globalization;

public class CommandArgument
{
    public CommandArgument(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }

    public string Value { get; }

    /// <summary>
    /// The value converted to the given parameter type of a reflected method.
    /// </summary>
    public object ToReflectedMethodInput(Type t)
    {
        if (t == typeof(string)) return Value;
        if (t == typeof(bool)) return ParamDefinition.ParseBool(Value);
        if (t.IsEnum) return Enum.Parse(t, Value, true);
        try
        {
            return Convert.ChangeType(Value, t, CultureInfo.InvariantCulture);
        }
        catch (FormatException e)
        {
            throw new ArgumentException($"Argument {Name} '{Value}' is not a {t.Name}", e);
        }
    }

    public override string ToString()
    {
        string value = Value ?? "";
        if (value.Length == 0 || value.IndexOf(' ') >= 0 || value.IndexOf('"') >= 0)
        {
            value = "\"" + value.Replace("\"", "\\\"") + "\"";
        }
        return string.IsNullOrEmpty(Name) ? value : Name + "=" + value;
    }
}

// The game's own debug console: base of a named command with typed parameters, run with parsed arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public abstract class DebugCommandDefinition
{
    /// <summary>
    /// Flags, so a result can carry several failures; SUCCESS is the empty set.
    /// </summary>
    [Flags]
    public enum ResultCode
    {
        SUCCESS = 0,
        FAILURE_COMMAND_NOT_FOUND = 1,
        FAILURE_INVALID_CONTEXT = 2,
        FAILURE_PARAM_NOT_PARSEABLE = 4,
        FAILURE_PARAM_REQUIREMENTS_NOT_MET = 8,
        FAILURE_EXCEPTION = 16,
    }

    private readonly Dictionary<string, string> currentArguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    protected DebugCommandDefinition(string name)
    {
        Name = name;
    }

    public string Name { get; }

    /// <summary>
    /// A format with a "{0}" slot for the command name; null or empty when the command has no button.
    /// </summary>
    protected virtual string LayoverPathFormat => string.Empty;

    public abstract IEnumerable<ParamDefinition> Parameters { get; }

    public virtual bool IsContextValid => true;

    public string LayoverCommandButtonPath => string.IsNullOrEmpty(LayoverPathFormat) ? LayoverPathFormat : string.Format(LayoverPathFormat, Name);

    protected abstract ResultCode RunCommand();

    /// <summary>
    /// Checks the context and the arguments against the parameters, then runs the command with them.
    /// Arguments are matched to parameters by name; an unnamed argument takes the next parameter in order.
    /// </summary>
    public ResultCode Run(IEnumerable<CommandArgument> arguments)
    {
        if (!IsContextValid)
        {
            return ResultCode.FAILURE_INVALID_CONTEXT;
        }

        List<ParamDefinition> parameters = (Parameters ?? Enumerable.Empty<ParamDefinition>()).ToList();
        currentArguments.Clear();
        int nextPositional = 0;
        foreach (CommandArgument argument in arguments ?? Enumerable.Empty<CommandArgument>())
        {
            if (argument == null) continue;
            string name = argument.Name;
            if (string.IsNullOrEmpty(name))
            {
                if (nextPositional >= parameters.Count) return ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET;
                name = parameters[nextPositional].Name;
            }
            int index = parameters.FindIndex(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (index >= nextPositional) nextPositional = index + 1;
            currentArguments[name] = argument.Value;
        }

        ResultCode result = ResultCode.SUCCESS;
        foreach (ParamDefinition param in parameters)
        {
            if (!currentArguments.TryGetValue(param.Name, out string value) || value == null)
            {
                if (param.IsRequired) result |= ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET;
            }
            else if (!param.CanParse(value))
            {
                result |= ResultCode.FAILURE_PARAM_NOT_PARSEABLE;
            }
        }

        if (result != ResultCode.SUCCESS)
        {
            return result;
        }

        try
        {
            return RunCommand();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return ResultCode.FAILURE_EXCEPTION;
        }
        finally
        {
            currentArguments.Clear();
        }
    }

    private string GetRaw(ParamDefinition param)
    {
        return currentArguments.TryGetValue(param.Name, out string value) ? value : null;
    }

    protected string GetStr(ParamDefinition param)
    {
        string value = GetRaw(param);
        if (value == null) throw new ArgumentException("No value was given for parameter " + param.Name);
        return value;
    }

    protected string GetOptStr(ParamDefinition param) => GetRaw(param);

    protected bool? GetOptBool(ParamDefinition param)
    {
        string value = GetRaw(param);
        return value == null ? (bool?)null : ParamDefinition.ParseBool(value);
    }

    protected float? GetOptFloat(ParamDefinition param)
    {
        string value = GetRaw(param);
        return value == null ? (float?)null : float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    protected int? GetOptInt(ParamDefinition param)
    {
        string value = GetRaw(param);
        return value == null ? (int?)null : param.ParseInt(value);
    }

    /// <summary>
    /// A slider value read as the nearest whole number.
    /// </summary>
    protected int? GetOptSliderInt(ParamDefinition param)
    {
        float? value = GetOptFloat(param);
        return value.HasValue ? UnityEngine.Mathf.RoundToInt(value.Value) : (int?)null;
    }
}

/*
 * Wraps a method as a debug command by reflection. At construction, each int, float, string or
 * bool parameter is turned into a ParamDefinition through ParamConverters, using its slider or
 * dropdown attributes, and kept paired with its ParameterInfo. Parameters of other types are left
 * out. When the command runs, each pair is turned back into an argument through
 * ReflectedMethodInputConverter, reading the entered value or falling back to the declared
 * default. The method is then invoked with no target, and its exceptions are mapped to result
 * codes. A separate static helper builds UI setups for attributed static properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;

public class ReflectedDebugCommand : DebugCommandDefinition
{
    /// <summary>
    /// Chooses the ParamDefinition builder by exact parameter type; a type missing here is dropped
    /// from convertedParams, so Parameters never shows it.
    /// </summary>
    private static Dictionary<Type, Func<ParameterInfo, ParamDefinition>> ParamConverters = new Dictionary<Type, Func<ParameterInfo, ParamDefinition>>
    {
        {typeof(int), GetIntConstraints},
        {typeof(float), GetFloatConstraints},
        {typeof(string), GetStringConstraints},
        {typeof(bool), GetBoolConstraints}
    };
    
    
    private readonly MethodBase reflectedMethod;
    /// <summary>
    /// The pairs keep the method's parameter order and feed both Parameters and the argument list
    /// built in GetReflectedMethodInputs.
    /// </summary>
    private readonly List<(ParameterInfo, ParamDefinition)> convertedParams;


    protected override string LayoverPathFormat { get; }

    public ReflectedDebugCommand(string path, MethodBase method): base(method.Name)
    {
        // Null or empty paths are stored unchanged; any other path is turned into a format with a
        // placeholder by SanitizePath.
        LayoverPathFormat = path.IsNullOrEmpty() ? path : SanitizePath(path);
        reflectedMethod = method;
        convertedParams = ConvertParamsToDebugDefinitions(method);
    }


    public override IEnumerable<ParamDefinition> Parameters => convertedParams.Select(pair => pair.Item2);

    /// <summary>
    /// Appends a {0} placeholder unless the path already ends in '}': "Tools/Player" gives
    /// "Tools/Player/{0}", "Tools/" gives "Tools/{0}", and "Tools/{0}" stays as is. Trailing
    /// whitespace is kept, so "Tools/ " becomes "Tools/ {0}".
    /// </summary>
    private string SanitizePath(string inputPath)
    {
        var lastNonWhitespaceCharIdx = inputPath.FirstIndexFromEndWhereNot(char.IsWhiteSpace);
        if(inputPath.IsIndexOutOfBounds(lastNonWhitespaceCharIdx))
        {
            return inputPath; //input is all whitespace
        }

        var endChar = inputPath[lastNonWhitespaceCharIdx];
        switch (endChar)
        {
            case '/':
            case '\\':
                return inputPath + "{0}";
            case '}': //the user has declared an explicit format. it's their responsibility now.
                return inputPath;
            default:
                return inputPath + "/{0}";
        }
    }

    private static ParamDefinition GetFloatConstraints(ParameterInfo arg)
    {
        SliderAtr sliderAttribute = arg.GetCustomAttribute<SliderAtr>();
        return GetSliderConstraintsFromAttribute(arg, sliderAttribute);
    }

    /// <summary>
    /// A DropdownAtr takes precedence over a SliderAtr; with neither, the int falls through to the
    /// default whole-number slider.
    /// </summary>
    private static ParamDefinition GetIntConstraints(ParameterInfo p)
    {
        var dropdownAttribute = p.GetCustomAttribute<DropdownAtr>();
        if (dropdownAttribute != null)
        {
            return new ParamDefinition(p.Name, ParamDefinition.Constraints.ForDropdown(dropdownAttribute.StoredEntries, !p.IsOptional));
        }
        var sliderAttribute = p.GetCustomAttribute<SliderAtr>();
        return GetSliderConstraintsFromAttribute(p, sliderAttribute);
    }

    private static ParamDefinition GetStringConstraints(ParameterInfo p)
    {
        return new ParamDefinition(p.Name, ParamDefinition.Constraints.ForString(!p.IsOptional));
    }
    private static ParamDefinition GetBoolConstraints(ParameterInfo p)
    {
        return new ParamDefinition(p.Name, ParamDefinition.Constraints.ForToggle(!p.IsOptional));
    }

    /// <summary>
    /// Without a SliderAtr, the span comes from SliderAtr.DefaultSpan around the parameter's
    /// default converted to int, and that fallback slider is whole-number.
    /// </summary>
    private static ParamDefinition GetSliderConstraintsFromAttribute(ParameterInfo reflectedParamInfo,
        SliderAtr slider)
    {
        //user has (nearly) specified their own constraints. we're trusting them at this point.
        if (slider != null)
        {
            return new ParamDefinition(reflectedParamInfo.Name,
                ParamDefinition.Constraints.ForSlider(slider.RangeAsVector, slider.UseWholeNumbers,
                    !reflectedParamInfo.IsOptional));
        }

        //user has not specified their own constraints, but the default value of zero is well-intentioned
        int sliderDefault;

        // A required parameter reports DefaultValue as DBNull, which is not null, so
        // HasDefaultValue is the check that keeps it out. Convert.ToInt32 rounds a float default
        // to the nearest even integer on a tie, e.g. 2.5f to 2 and 3.7f to 4.
        if (reflectedParamInfo.DefaultValue != null && reflectedParamInfo.HasDefaultValue)
        {
            sliderDefault = Convert.ToInt32(reflectedParamInfo.DefaultValue);
        }
        else
        {
            sliderDefault = 0;
        }

        return new ParamDefinition(reflectedParamInfo.Name,
            ParamDefinition.Constraints.ForSlider(SliderAtr.DefaultSpan(sliderDefault), true,
                !reflectedParamInfo.IsOptional));
    }

    /// <summary>
    /// Argument building happens inside the try, so an ArgumentException thrown by the input
    /// converters is reported the same way as one from Invoke rejecting an argument.
    /// </summary>
    protected override ResultCode RunCommand()
    {
        try
        {
            // The null target only suits static methods. If a parameter was dropped for its type,
            // the argument array is shorter than the signature and Invoke throws
            // TargetParameterCountException.
            reflectedMethod.Invoke(null, GetReflectedMethodInputs());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // Every exception is logged first. TargetInvocationException wraps an exception thrown
            // inside the invoked method, and any unlisted type counts as a general failure.
            switch (e)
            {
                case ArgumentException _:
                    return ResultCode.FAILURE_PARAM_NOT_PARSEABLE;
                case TargetInvocationException _:
                    return ResultCode.FAILURE_EXCEPTION;
                case TargetParameterCountException _:
                    return ResultCode.FAILURE_PARAM_REQUIREMENTS_NOT_MET;
                case MethodAccessException _:
                    return ResultCode.FAILURE_INVALID_CONTEXT;
                default:
                    return ResultCode.FAILURE_EXCEPTION;
            }
        }

        return ResultCode.SUCCESS;
    }

    private List<(ParameterInfo, ParamDefinition)> ConvertParamsToDebugDefinitions(MethodBase method)
    {
        var constructedParams = method
            .GetParameters()
            .Where(p => ParamConverters.ContainsKey(p.ParameterType))
            .Select(p => (p, ParamConverters[p.ParameterType](p))).ToList();
        return constructedParams;
    }


    /// <summary>
    /// Keyed by the reflected parameter's type, while each converter then checks the
    /// ParamDefinition's own ParamType to choose how the entered value is read.
    /// </summary>
    private static Dictionary<Type,Func<ReflectedDebugCommand, ParameterInfo, ParamDefinition, object>> ReflectedMethodInputConverter = new Dictionary<Type, Func<ReflectedDebugCommand,ParameterInfo, ParamDefinition, object>>
    {
        {typeof(int), GetIntMethodInput},
        {typeof(float), GetFloatMethodInput},
        {typeof(bool), GetBoolMethodInput},
        {typeof(string), GetStringMethodInput},
    };

    /// <summary>
    /// GetIntConstraints may have built either a dropdown or a slider for an int parameter, so
    /// ParamType picks the matching getter. A null result falls back to the parameter's declared
    /// default.
    /// </summary>
    private static object GetIntMethodInput(ReflectedDebugCommand cmdInstance, ParameterInfo reflectedIntParam, ParamDefinition debugParam)
    {
        if (debugParam.ParamType == typeof(int))
        {
            return cmdInstance.GetOptInt(debugParam) ?? reflectedIntParam.DefaultValue;
        }
        else if (debugParam.ParamType == typeof(float))
        {
            return cmdInstance.GetOptSliderInt(debugParam) ?? reflectedIntParam.DefaultValue;
        }
        throw new ArgumentException("There is no int conversion specified for debug command ParamDefinitions of type " +
                                    debugParam.ParamType.Name);
    }
    private static object GetFloatMethodInput(ReflectedDebugCommand cmdInstance, ParameterInfo reflectedFloatParam, ParamDefinition debugParam)
    {
        if (debugParam.ParamType != typeof(float))
        {
            throw new ArgumentException("There is no float conversion specified for debug command ParamDefinitions of type " +
                                        debugParam.ParamType.Name);
        }
        // Falls back to the declared default when GetOptFloat returns null.
        return cmdInstance.GetOptFloat(debugParam) ?? reflectedFloatParam.DefaultValue;
    }
    private static object GetStringMethodInput(ReflectedDebugCommand cmdInstance, ParameterInfo reflectedStrParam, ParamDefinition debugParam)
    {
        return cmdInstance.GetOptStr(debugParam) ?? reflectedStrParam.DefaultValue;
    }
    private static object GetBoolMethodInput(ReflectedDebugCommand cmdInstance, ParameterInfo reflectedBoolParam, ParamDefinition debugParam)
    {
        if (debugParam.ParamType != typeof(bool))
        {
            throw new ArgumentException("There is no bool conversion specified for debug command ParamDefinitions of type " +
                                        debugParam.ParamType.Name);
        }
        return cmdInstance.GetOptBool(debugParam) ?? reflectedBoolParam.DefaultValue;
    }

    /// <summary>
    /// Builds one argument per converted pair, in parameter order; a null return passes no
    /// arguments to Invoke.
    /// </summary>
    private object[] GetReflectedMethodInputs()
    {
        var methodInputs = new List<object>();
        
        bool AreAnyMethodParamsUnknown() =>
            convertedParams.Any(paramPair => !ReflectedMethodInputConverter.ContainsKey(paramPair.Item1.ParameterType));
        
        if (AreAnyMethodParamsUnknown())
        {
            return null;
        }
        
        foreach (var (reflectedParamInfo, debugParam) in convertedParams)
        {
            methodInputs.Add(ReflectedMethodInputConverter[reflectedParamInfo.ParameterType](this, reflectedParamInfo, debugParam));
        }

        return methodInputs.ToArray();
    }

    /// <summary>
    /// Returns null unless the property's type and attribute form a supported pair: bool with
    /// ToggleAtr, string with TextFieldAtr, or int or float with SliderAtr. Getters and setters are
    /// invoked with no target, so the property must be static.
    /// </summary>
    public static DebugLayoverUiElementSetup GetUiElementSetupForStaticProperty(string parentIdentifier,
        PropertyInfo property)
    {
        Type propType = property.PropertyType;
        // For a parent identifier "Settings" and a property Volume, this gives "Settings.Volume".
        string declIdentifier = parentIdentifier + "." + property.Name;


        MethodInfo getter = property.GetGetMethod();
        MethodInfo setter = property.GetSetMethod();
        if (propType == typeof(bool))
        {
            var attr = property.GetCustomAttribute<ToggleAtr>();
            if (attr == null) return null;
            return new DebugToggle.SetupParams(
                property.Name,
                declIdentifier,
                DataScope.Global,
                () => (bool)getter.Invoke(null, null),
                val => setter.Invoke(null, new object[] {val})
            );
        }

        if (propType == typeof(string))
        {
            var attr = property.GetCustomAttribute<TextFieldAtr>();
            if (attr == null) return null;
            return new DebugTextField.SetupParams(
                property.Name,
                declIdentifier,
                DataScope.Global,
                val => setter.Invoke(null, new object[] {val}),
                () => (string) property.GetGetMethod().Invoke(null, null)
            );
        }

        if (propType == typeof(int))
        {
            var attr = property.GetCustomAttribute<SliderAtr>();
            if (attr != null)
            {
                // Int sliders are forced to whole numbers, and the slider value is rounded with
                // Mathf.RoundToInt before it is set, so 3.6 is stored as 4.
                return new DebugSlider.SetupParams(
                    property.Name,
                    declIdentifier,
                    attr.Min,
                    attr.Max,
                    true,
                    () => (int) getter.Invoke(null, null),
                    DataScope.Global,
                    val => setter.Invoke(null, new object[] {Mathf.RoundToInt(val)})
                );
            }
        }

        if (propType == typeof(float))
        {
            var attr = property.GetCustomAttribute<SliderAtr>();
            if (attr != null)
            {
                // Float sliders take their whole-number setting from the attribute and pass the
                // value through unrounded.
                return new DebugSlider.SetupParams(
                    property.Name,
                    declIdentifier,
                    attr.Min,
                    attr.Max,
                    attr.UseWholeNumbers,
                    () => (float) getter.Invoke(null, null),
                    DataScope.Global,
                    val => setter.Invoke(null, new object[] {val})
                );
            }
        }

        return null;
    
    }
}

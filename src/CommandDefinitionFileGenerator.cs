/*
 * Builds C# source text for debug command definitions from reflected method parameters. Each
 * parameter becomes one static ParamDefinition field declaration. GetParamDefDeclaration fills
 * paramDeclarationFormat with the parameter name and with a Constraints argument list that
 * ConstraintsConstructorFormat builds for the parameter's type, drawing on IsOptional and the
 * ParamRange and Discretized attributes. ConvertMethodToCommandDefinitionClass puts these fields
 * under a class header, and ConvertClassToCommandGroup writes them to the console for methods
 * chosen by return type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class CommandDefinitionFileGenerator
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ParamRange : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public ParamRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Interpolates the raw float values, so ParamRange(1, 5) yields "new Vector2(1, 5)" as
        /// declaration text.
        /// </summary>
        public string DeclarationString => $"new Vector2({min}, {max})";
    }
    
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class Discretized : PropertyAttribute
    {
        public Discretized()
        {
        }
    }
    
    private static Type[] supportedInputTypes = {typeof(int), typeof(string), typeof(float), typeof(bool)};

    /// <summary>
    /// {0} is the parameter name, used both for the field name and the string passed to
    /// ParamDefinition, and {1} is the constructor argument list, so a required int parameter named
    /// count gives a field countParam with arguments typeof(int), countOptions, true.
    /// </summary>
    private static string paramDeclarationFormat =
        "    public static ParamDefinition {0}Param = new ParamDefinition(\"{0}\", new ParamDefinition.Constraints({1}));";
    
    private static string GetReqStr(ParameterInfo p)
    {
        return (p.IsOptional ? "false" : "true");
    }

    private static string GetDropdownOptionsVarName(ParameterInfo p)
    {
        return p.Name + "Options";
    }
    

    private static string GetFloatRange(ParameterInfo p)
    {
        // Without a ParamRange attribute on the parameter, the emitted float range falls back to 0
        // to 10.
        return p.GetCustomAttribute<ParamRange>()?.DeclarationString
               ?? DefaultFloatRangeDeclaration;
    }

    private static string DefaultFloatRangeDeclaration => $"new Vector2(0f, 10f)";
    
    private static string GetDiscretizedFloatState(ParameterInfo p)
    {
        return
            p.GetCustomAttribute<Discretized>() == null
                ? "false"
                : "true";
    }
    
    /// <summary>
    /// Keyed by the exact parameter type; each entry emits the Constraints constructor arguments
    /// and ends with the required flag, which is "false" only for optional parameters. Int entries
    /// refer to a variable named after the parameter plus "Options", which the emitted code
    /// references but this generator does not declare.
    /// </summary>
    private static Dictionary<Type, Func<ParameterInfo, string>> ConstraintsConstructorFormat = 
        new Dictionary<Type, Func<ParameterInfo, string>>()
        {
            {typeof(string), (p) => "typeof(string), " + GetReqStr(p)},
            {typeof(bool),   (p) => "typeof(bool),   " + GetReqStr(p)},
            {typeof(int),    (p) => "typeof(int),    " + GetDropdownOptionsVarName(p) + ", " + GetReqStr(p)},
            {typeof(float),  (p) => "typeof(float),  " + GetFloatRange(p) + ", " + GetDiscretizedFloatState(p) + ", " + GetReqStr(p)},
        };


    public static void ConvertClassToCommandGroup<T>()
    {
        var classType = typeof(T);
        var convertibleMethods = GetConvertibleMethods(classType);

        foreach (var convertibleMethod in convertibleMethods)
        {
            foreach (var p in convertibleMethod.GetParameters())
            {
                Console.WriteLine(GetParamDefDeclaration(p));
            }
        }
    }

    /// <summary>
    /// Selects public methods, as returned by GetMethods with no binding flags, whose declared
    /// return type is exactly MethodBase; nothing else about the method is checked.
    /// </summary>
    private static IEnumerable<MethodBase> GetConvertibleMethods(Type classType)
    {
        foreach (var methodInfo in classType.GetMethods())
        {
            if(methodInfo.ReturnType == typeof(MethodBase))
            {
                yield return methodInfo;
            }
        }
    }

    public static string ConvertMethodToCommandDefinitionClass(MethodBase method)
    {
        String declName = $"{method.Name}Command";
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("public class " + declName + " : DebugCommandDefinition");
        sb.AppendLine("{");
        sb.AppendLine($"    public static string CommandName = \"{method.Name}\";");
        sb.AppendLine().AppendLine();
        foreach (var paramInfo in method.GetParameters())
        {
            sb.AppendLine(GetParamDefDeclaration(paramInfo));
        }
        
        sb.AppendLine();
        sb.AppendLine("    protected override string LayoverPathFormat => \"\"; //replace with path you want this option to live in");
        return sb.ToString();
    }

    private static string GetParamDefDeclaration(ParameterInfo parameterInfo)
    {
        return string.Format(paramDeclarationFormat, 
            parameterInfo.Name, 
            GetConstraintsConstructorContents(parameterInfo)
        );
    }    
    private static string GetConstraintsConstructorContents(ParameterInfo parameterInfo)
    {
        // A parameter type with no entry gets a console notice and falls back to a bare
        // typeof(...) argument that uses the type's ToString name.
        if (!ConstraintsConstructorFormat.ContainsKey(parameterInfo.ParameterType))
        {
            Console.Write(
                $"No specialized Constraints constructor defined for object of type {parameterInfo.ParameterType}");
            return $"typeof({parameterInfo.ParameterType})";
        }

        return ConstraintsConstructorFormat[parameterInfo.ParameterType].Invoke(parameterInfo);
    }
}

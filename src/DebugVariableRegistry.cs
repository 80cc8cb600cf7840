/*
 * Keeps settable variables keyed by their AccessName so they can be looked up and set from text by
 * name.
 */
using System.Collections.Generic;


public class DebugVariableRegistry
{
    private readonly Dictionary<string, ISettableVariable> registeredVariables = new Dictionary<string, ISettableVariable>();

    /// <summary>
    /// Returns false and keeps the existing entry when the name is already taken, so the first
    /// registration of a name wins.
    /// </summary>
    public bool RegisterVariable(ISettableVariable globalVar)
    {
        if (registeredVariables.ContainsKey(globalVar.AccessName))
        {
            return false;
        }

        registeredVariables.Add(globalVar.AccessName, globalVar);
        return true;
    }

    public bool HasVariableNamed(string name)
    {
        return registeredVariables.ContainsKey(name);
    }

    public ISettableVariable GetVariable(string variableName)
    {
        if (registeredVariables.TryGetValue(variableName, out ISettableVariable foundVar))
        {
            return foundVar;
        }

        return null;
    }

    /// <summary>
    /// Parsing is left to the variable's SetValueByParse; true only means the name was found, not
    /// that the text parsed.
    /// </summary>
    public bool SetVariable(string variableName, string variableValueStr)
    {
        if (registeredVariables.TryGetValue(variableName, out ISettableVariable foundVar))
        {
            foundVar.SetValueByParse(variableValueStr);
            return true;
        }

        return false;
    }

    public IEnumerable<ISettableVariable> AllVariables => registeredVariables.Values;
}

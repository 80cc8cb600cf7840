/*
 * Variable that is set by parsing a string, exposes its type, scope, access name and string value,
 * reports whether it resets after use, and can reset itself.
 */
using LANNOLIX.Variables;

public interface ISettableVariable
{
    System.Type DataType { get; }
    DataScope Scope { get; }
    string AccessName { get; }
    string Value { get; }
    void SetValueByParse(string varString);
    bool ShouldResetAfterUse { get; }
    void Reset();
}

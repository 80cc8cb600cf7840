/*
 * Builds a debug command from delegates instead of a subclass. The command body, an optional
 * context check and the path format are passed to a constructor, and the overridden members simply
 * return them. The path format is stored as given.
 */
using System.Collections.Generic;

public class DelegatedDebugCommand : DebugCommandDefinition
{
    public delegate ResultCode DebugCommandDelegate();
    public delegate bool ContextValidatorDelegate();

    private readonly DebugCommandDelegate _command;
    private readonly ContextValidatorDelegate _contextValidator;

    public DelegatedDebugCommand(string pathFormat, string name, DebugCommandDelegate commandDelegate, IEnumerable<ParamDefinition> commandParams, ContextValidatorDelegate contextValidator = null): base(name)
    {
        LayoverPathFormat = pathFormat;
        Parameters = commandParams;
        _command = commandDelegate;
        _contextValidator = contextValidator;
    }
    
     public DelegatedDebugCommand(string pathFormat, string name, DebugCommandDelegate commandDelegate, ContextValidatorDelegate contextValidator = null): base(name)
    {
        LayoverPathFormat = pathFormat;
        _command = commandDelegate;
        _contextValidator = contextValidator;
        Parameters = NoParams();
    }
     /// <summary>
     /// With no validator supplied, the command counts as valid in every context.
     /// </summary>
     public override bool IsContextValid => _contextValidator?.Invoke() ?? true;
    protected override string LayoverPathFormat { get; }
    public override IEnumerable<ParamDefinition> Parameters { get; }
    
    protected override ResultCode RunCommand()
    {
        return _command();
    }
    /// <summary>
    /// Gives the parameterless constructor an empty sequence, so Parameters is not null for that
    /// overload.
    /// </summary>
    private IEnumerable<ParamDefinition> NoParams()
    {
        yield break;
    }
}

using System.Reflection;

/// <summary>
/// Sample class for the reflection and stub generator; only methods returning MethodBase are
/// treated as convertible.
/// </summary>
public class CommandSourceTest
{
    //this method cannot give parameters that make sense, so it should not have a copy.
    public void NonConvertiblePublicMethod() { }
    
    //this method can give parameters that are easily convertible.
    public MethodBase ConvertiblePublicMethod()
    {
        return MethodBase.GetCurrentMethod();
    }
    
    private MethodBase ConvPrivateMethod()
    {
        return MethodBase.GetCurrentMethod();
    }
}

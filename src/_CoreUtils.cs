/// <summary>The global name under which most views call the core helpers.</summary>
public class _CoreUtils : _Rainier.Scripts.Utils.CoreUtils
{
}

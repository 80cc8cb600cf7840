/// <summary>
/// A PlayerCardOwner subclass that adds no members and inherits all behaviour.
/// </summary>
public class TempCardOwner : PlayerCardOwner
{
}

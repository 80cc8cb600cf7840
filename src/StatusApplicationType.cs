/// <summary>
/// Status application kinds: apply 0, damage 1 and remove 2.
/// </summary>
public enum StatusApplicationType
{
    Apply = 0,
    Damage = 1,
    Remove = 2
}

/// <summary>
/// Sort orders with explicit values: owned, unowned, newest and oldest.
/// </summary>
public enum SortType
{
    Owned = 0,
    Unowned = 1,
    Newest = 2,
    Oldest = 3,
}

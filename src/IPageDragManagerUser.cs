/// <summary>
/// Requires a PageDragManager property with both getter and setter, so a manager can be assigned to
/// the implementer.
/// </summary>
public interface IPageDragManagerUser
{
    public PageDragManager pageDragManager { get; set; }
}

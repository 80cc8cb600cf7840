/// <summary>
/// Single method that turns a hover highlight on or off from one boolean.
/// </summary>
public interface IHoverStateHighlightController
{
    public void SetHoverHighlight(bool isHovering);
}

/// <summary>
/// Customization item whose Setup override only forwards the id and index to CustomizationItem's
/// Setup.
/// </summary>
public class AvatarCustomizationItem : CustomizationItem
{
    public override void Setup(string id, int itemIndex)
    {
        base.Setup(id, itemIndex);
    }
}

public class CentralBoardDropTarget : PlayerCardDropTarget
{
    /// <summary>
    /// Called when the card is hovered. Plays animation.
    /// </summary>
    /// <param name="card"></param>
    public override void OnHoverEnter(Card3D card)
    {
        // Required always: Base class tells this gameobject to become an owner if it accepts the card.
        base.OnHoverEnter(card);
        // Play animation
        highlight.HighlightAnim.SetBool("isHovering", true);
    }

    /// <summary>
    /// Called when hoving is exited. Plays animation.
    /// </summary>
    /// <param name="card"></param>
    public override void OnHoverExit(Card3D card)
    {
        // Base exit handling runs before the animation flag is cleared, matching the order used on
        // hover enter.
        base.OnHoverExit(card);

        highlight.HighlightAnim.SetBool("isHovering", false);
    }
}

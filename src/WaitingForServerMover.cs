/// <summary>
/// Stops the card's running animations and queues reparenting, then runs the base start logic.
/// </summary>
public class WaitingForServerMover : CardMover
{
    protected override void MoverStart(CardPositioner positioner)
    {
        positioner.StopAllAnimations();
        positioner.QueueAnimation(GetParentingAnim(), this);
        base.MoverStart(positioner);
    }
}

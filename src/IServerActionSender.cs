/// <summary>
/// Single call that switches a server action sender between interactable and not.
/// </summary>
public interface IServerActionSender
{
    public void SetInteractable(bool isActive);
}

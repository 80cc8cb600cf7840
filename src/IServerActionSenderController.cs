/// <summary>
/// Sets the interactability of its senders through one boolean.
/// </summary>
public interface IServerActionSenderController
{
    public void SetSenderInteractability(bool isActive);
}

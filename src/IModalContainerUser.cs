/// <summary>
/// Single method through which the implementer supplies its ModalDrawerBuilder.
/// </summary>
public interface IModalContainerUser
{
    public ModalDrawerBuilder GetModalBuilder();
}

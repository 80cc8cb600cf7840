/// <summary>
/// Always reports that it awaits a selection and ignores every selection it receives.
/// </summary>
public class CardInteractionBlock : IBoardSelectionListener
{
    public bool IsAwaitingSelection => true;

	public void ReportSelection(Card3D selection)
	{
	}
}

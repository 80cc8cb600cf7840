/// <summary>
/// Describes one card ownership change; insertionIndex defaults to -1.
/// </summary>
public class OwnerData
{
	public Card3D card;

	public PlayerPos playerPos;

	public bool onlyAnimate;

	public bool fromServerOperation;

	public int insertionIndex = -1;
}

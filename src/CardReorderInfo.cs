/// <summary>
/// Records one card's move within an ordered list: its entity ID plus the index it leaves and the
/// index it reaches.
/// </summary>
public class CardReorderInfo
{
	public Card3D ControlledCard;
	public string EntityID { get; private set; }
	public int FromIndex { get; private set; }
	public int ToIndex { get; private set; }
		
	public CardReorderInfo( string entityID, int fromIndex, int toIndex )
	{
		EntityID = entityID;
		FromIndex = fromIndex;
		ToIndex = toIndex;
	}
}

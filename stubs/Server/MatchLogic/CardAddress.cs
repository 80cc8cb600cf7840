// Stand-in for the match rules library: where a card sits (entity, board position, index, parent).
namespace MatchLogic
{
    public class CardAddress
    {
        public string entityID;
        public BoardPos pos;
        public int index;
        public string parentEntityID;

        public CardAddress()
        {
        }

        public CardAddress(string entityID, BoardPos pos, int index = 0, string parentEntityID = null)
        {
            this.entityID = entityID;
            this.pos = pos;
            this.index = index;
            this.parentEntityID = parentEntityID;
        }

        public override bool Equals(object obj)
        {
            return obj is CardAddress other && entityID == other.entityID && pos == other.pos && index == other.index && parentEntityID == other.parentEntityID;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(entityID, pos, index, parentEntityID);
        }
    }
}

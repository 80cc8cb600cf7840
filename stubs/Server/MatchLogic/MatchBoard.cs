// Stand-in for the match rules library: a snapshot of the board, its entities and where each card is.
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class MatchBoard
    {
        public MatchEntity boardEntity = new MatchEntity { entityID = "board" };
        public PlayerEntity player1 = new PlayerEntity { entityID = "player1", currentPos = BoardPos.Player };
        public PlayerEntity player2 = new PlayerEntity { entityID = "player2", currentPos = BoardPos.Opponent };
        public readonly List<CardEntity> cards = new List<CardEntity>();

        public CardEntity stadium => cards.FirstOrDefault(c => c.parent == null && c.currentPos == BoardPos.Stadium);
        public CardEntity p1Active => cards.FirstOrDefault(c => c.parent == null && c.currentPos == BoardPos.P1FocusA);
        public CardEntity p2Active => cards.FirstOrDefault(c => c.parent == null && c.currentPos == BoardPos.P2FocusA);
        public List<CardEntity> p1Hand => At(BoardPos.P1Hand);
        public List<CardEntity> p2Hand => At(BoardPos.P2Hand);
        public List<CardEntity> p1Deck => At(BoardPos.P1Deck);
        public List<CardEntity> p2Deck => At(BoardPos.P2Deck);
        public List<CardEntity> p1Prize => At(BoardPos.P1Prize);
        public List<CardEntity> p2Prize => At(BoardPos.P2Prize);

        private List<CardEntity> At(BoardPos pos)
        {
            return cards.Where(c => c.parent == null && c.currentPos == pos).OrderBy(c => c.index).ToList();
        }

        public List<CardEntity> GetPlayer1ActiveCards() => cards.Where(c => c.isPlayer1 && c.parent == null).ToList();
        public List<CardEntity> GetPlayer2ActiveCards() => cards.Where(c => !c.isPlayer1 && c.parent == null).ToList();
        public List<CardEntity> GetPlayer1AttachedCards() => cards.Where(c => c.isPlayer1 && c.parent != null).ToList();
        public List<CardEntity> GetPlayer2AttachedCards() => cards.Where(c => !c.isPlayer1 && c.parent != null).ToList();
        public List<CardEntity> GetAllPlayer1Cards() => cards.Where(c => c.isPlayer1).ToList();
        public List<CardEntity> GetAllPlayer2Cards() => cards.Where(c => !c.isPlayer1).ToList();

        public MatchEntity GetEntityByID(string entityID)
        {
            if (boardEntity.entityID == entityID) return boardEntity;
            if (player1.entityID == entityID) return player1;
            if (player2.entityID == entityID) return player2;
            return cards.FirstOrDefault(c => c.entityID == entityID);
        }

        public List<MatchEntity> GetMatchEntities(BoardPos pos)
        {
            List<MatchEntity> found = new List<MatchEntity>();
            if (player1.currentPos == pos) found.Add(player1);
            if (player2.currentPos == pos) found.Add(player2);
            found.AddRange(At(pos));
            return found;
        }

        public void Place(CardEntity card, BoardPos pos, CardEntity parent = null)
        {
            card.parent?.attachedCards.Remove(card);
            card.parent = parent;
            parent?.attachedCards.Add(card);
            card.currentPos = parent != null ? parent.currentPos : pos;
            card.index = parent != null ? parent.attachedCards.Count - 1 : At(pos).Count(c => c != card);
            if (!cards.Contains(card))
                cards.Add(card);
        }
    }
}

// Stand-in for the match rules library: the entities of a match (board, players, cards) with their metadata.
using System.Collections.Generic;

namespace MatchLogic
{
    public class MatchEntity
    {
        public string entityID;
        public BoardPos currentPos;
        public readonly Dictionary<(MetaDataKey, int), object> metaData = new Dictionary<(MetaDataKey, int), object>();

        public bool HasMetaData(MetaDataKey key, int index = -1)
        {
            return metaData.ContainsKey((key, index));
        }

        public T GetMetaData<T>(MetaDataKey key, int index = -1, bool defaultIfMissing = false)
        {
            if (metaData.TryGetValue((key, index), out object value))
                return (T)System.Convert.ChangeType(value, typeof(T));
            if (defaultIfMissing)
                return default(T);
            throw new KeyNotFoundException("No metadata " + key + " on entity " + entityID);
        }

        public void SetMetaData(MetaDataKey key, object value, int index = -1)
        {
            metaData[(key, index)] = value;
        }
    }

    public class PlayerEntity : MatchEntity
    {
    }

    public class CardEntity : MatchEntity
    {
        public string cardSourceID;
        public bool isPlayer1;
        public string cardEnergyIcon;
        public int index;
        public CardEntity parent;
        public readonly List<CardEntity> attachedCards = new List<CardEntity>();
        // The printed card this entity is an instance of, read from the card data.
        public RainierClientSDK.CardInfo cardSource => new RainierClientSDK.CardInfo { cardEntity = this };

        public List<CardEntity> AllAttachedCards()
        {
            List<CardEntity> all = new List<CardEntity>();
            foreach (CardEntity child in attachedCards)
            {
                all.Add(child);
                all.AddRange(child.AllAttachedCards());
            }
            return all;
        }
    }
}

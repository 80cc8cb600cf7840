// Stand-in for the shared SDK library: a match player's public details.
using SharedLogicUtils.DataTypes;

namespace SharedSDKUtils
{
    public class PlayerDetails
    {
        public string playerId;
        public string playerName;
        public uint playerExp;
        public DeckInfo deckInfo;
        public Outfit outfit;
    }
}

// Stand-in for the match rules library: the settings a player brings into a match.
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;

namespace MatchLogic
{
    public class PlayerSettings
    {
        public string name;
        public DeckInfo deckInfo;
        public Outfit outfit;
        public GameMode gameMode;
        public GameplayType gameplayType;
        public MatchMode matchMode;
        public bool useAutoSelect;
        public bool useMatchTimer;
        public bool useOperationTimer;
    }
}

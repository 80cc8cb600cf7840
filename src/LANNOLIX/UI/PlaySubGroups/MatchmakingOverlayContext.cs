/*
 * Plain value bundle of matchmaking overlay inputs: gameplay type, game mode, deck, lobby code and
 * friend screen name. Being a struct, it is copied when assigned or passed.
 */
using MatchLogic;
using SharedSDKUtils;
using LANNOLIX.Extensions;
using UnityEngine.UI;

namespace LANNOLIX.UI.PlaySubGroups
{
    public struct MatchmakingOverlayContext
    {
        public GameplayType gameplayType;
        public GameMode gameMode;
        public DeckInfo deck;
        public string lobbyCode;
        public string friendScreenName;
    }
}

/*
 * Declares the abstract mulligan view that each concrete view fills from a player's name, ID,
 * mulligans and bottom button setup.
 */
using System.Collections.Generic;
using MatchLogic;
using static MulliganController;

public abstract class MulliganCustomView : BattleMenuCustomView {
    public abstract void SetupDisplay(BattleMenu sourceMenu, string playerName, PlayerID whichPlayer, List<Mulligan> mulligans, BottomButtonSetup bottomSetup);
}

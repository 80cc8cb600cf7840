/*
 * Collects mulligan card IDs for each player during a match and later replays them in an overlay,
 * local player first, then opponent. ShowMulligans is a coroutine: for each player with entries it
 * opens MatchManager's mulliganOverlay with a Done button wired to OnMulligansClose. It then waits
 * frame by frame until that callback sets currentMode back to NONE. After both players it clears
 * both lists, so each batch is shown once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MatchLogic;
using MatchLogic.Cards;
using MatchLogic.Commands.Messages;
using LANNOLIX.Localization;
using RainierClientSDK;
using LANNOLIX.Commands;

public class MulliganController
{

    public class Mulligan
    {
        public List<string> cardEntityIds { get; }
        public List<string> cardSourceIds { get; }

        public Mulligan(List<string> entityIds)
        {
            // Keeps the caller's list reference. cardSourceIds is built in the same order, with
            // one entry per ID.
            cardEntityIds = entityIds;
            cardSourceIds = new List<string>();
            foreach (var id in cardEntityIds)
            {
                string temp = "";
                // A failed lookup is swallowed and the entry stays an empty string, so both lists
                // keep the same length.
                try
                {
                    temp = CardInfo.Get(id).cardSourceID;
                }
                catch { }

                cardSourceIds.Add(temp);
            }
        }
    }

    private enum MulliganMode
    {
        NONE,
        LOCAL,
        OPPONENT
    }

    private MulliganMode currentMode;

    private List<Mulligan> localMulligans = new List<Mulligan>();
    private List<Mulligan> opponentMulligans = new List<Mulligan>();
    
    /// <summary>
    /// NONE falls through to the opponent list. It is only read while a player's overlay is being
    /// opened, when the mode is LOCAL or OPPONENT.
    /// </summary>
    private List<Mulligan> currentMulligans => currentMode == MulliganMode.LOCAL ? localMulligans : opponentMulligans;

    public void AddMulligan(PlayerID player, List<string> entityIds)
    {
        // IDs for any other PlayerID are dropped.
        if (player == PlayerID.LOCAL)
        {
            localMulligans.Add(new Mulligan(entityIds));
        }
        else if (player == PlayerID.OPPONENT)
        {
            opponentMulligans.Add(new Mulligan(entityIds));
        }
    }

    public IEnumerator ShowMulligans()
    {
        if(localMulligans.Count > 0)
            yield return ShowMulligans(PlayerID.LOCAL);
        
        if(opponentMulligans.Count > 0)
            yield return ShowMulligans(PlayerID.OPPONENT);

        Reset();
    }
 
    IEnumerator ShowMulligans(PlayerID player)
    {
        currentMode = player == PlayerID.LOCAL ? MulliganMode.LOCAL : MulliganMode.OPPONENT;

        MonoSingleton<MatchManager>.instance.HideSetupBanner();
			
        var buttonClickedEvent = new Button.ButtonClickedEvent();
        buttonClickedEvent.AddListener(OnMulligansClose);
        var onClickInfo = new BottomButtonSetup(true, "global_done", true, buttonClickedEvent, null);
			
        var playerName = NetworkMatchController.GetPlayerName(player).ToUpper();
        MonoSingleton<MatchManager>.instance.mulliganOverlay.Open(playerName, player, currentMulligans, onClickInfo);

        // Polls once per frame, so the coroutine does not end until OnMulligansClose is called.
        while (currentMode != MulliganMode.NONE)
            yield return null;
    }
    
    

    public void OnMulligansClose()
    {
        
        currentMode = MulliganMode.NONE;
        
        
        MonoSingleton<MatchManager>.instance.mulliganOverlay.Close();
    }

    public void Reset()
    {
        localMulligans.Clear();
        opponentMulligans.Clear();
    }
}

/*
 * Starts a PVE unranked match on entering the state, keeping input blocked until matchmaking calls
 * back.
 */
using SharedSDKUtils;
using UnityEngine.Serialization;


public class FTUEForceMatch : RainierStateMachineBehaviour {
    protected override void EnterState() {
        ManagerSingleton<OverlayManager>.instance.BlockInput(state: true);
        NetworkMatchController.JoinMatchMaking(null, MatchLogic.GameplayType.PVE, MatchLogic.GameMode.Unranked, "", OnMatchCreated);
    }

    /// <summary>
    /// Stores the returned player details before starting the offline match, then unblocks input
    /// and advances.
    /// </summary>
    void OnMatchCreated(PlayerDetails[] playerDetails) {
        NetworkMatchController.playerDetails = playerDetails;
        NetworkMatchController.StartOfflineMatch();
        ManagerSingleton<OverlayManager>.instance.BlockInput(state: false);
        NextState();
    }
}

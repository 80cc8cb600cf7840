/*
 * Pushes tutorial configuration into the FTUE manager on entry: the battle detail text IDs, five
 * checkpoint numbers, and the required deck's ID, box, coin, sleeve and per-checkpoint card lists.
 * The jump to the current checkpoint comes last, after all three setup calls. This step never
 * calls NextState itself.
 */
using System.Collections.Generic;
using LANNOLIX.Collections.Reorderable;
using UnityEngine;

public class FTUESetupData : RainierStateMachineBehaviour {
	[SerializeField] private List<string> battleDetailLocIDs;
	[SerializeField] private int firstBattleCheckpoint;
	[SerializeField] private int questCheckpoint;
	[SerializeField] private int tierCheckpoint;
	[SerializeField] private int purchaseCheckpoint;
	[SerializeField] private int finalCheckpoint;
	[SerializeField] private string requiredDeckLocID;
	[SerializeField] private string requiredDeckBox;
	[SerializeField] private string requiredDeckCoin;
	[SerializeField] private string requiredDeckSleeve;
	/// <summary>
	/// Holds the required deck's cards keyed by checkpoint, and can be reordered in the inspector.
	/// </summary>
	[SerializeField] [Reorderable] private FTUEManager.Checkpoint2CardList requiredDeckCardsByCheckpoint = new FTUEManager.Checkpoint2CardList();

	protected override void EnterState() {
		ManagerSingleton<FTUEManager>.instance.SetupBattleDetailLocIDs(battleDetailLocIDs);
		ManagerSingleton<FTUEManager>.instance.SetupCheckpoints(firstBattleCheckpoint, questCheckpoint, tierCheckpoint, purchaseCheckpoint, finalCheckpoint);
		ManagerSingleton<FTUEManager>.instance.SetupRequiredDeckCards(requiredDeckLocID, requiredDeckBox, requiredDeckCoin, requiredDeckSleeve, requiredDeckCardsByCheckpoint);
		ManagerSingleton<FTUEManager>.instance.JumpToCurrentCheckpoint();
	}
}

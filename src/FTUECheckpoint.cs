/*
 * On entry, records the checkpoint with its step ID, name and quest flag on the FTUE manager, and
 * ignores the callback's result.
 */
using UnityEngine;

public class FTUECheckpoint : RainierStateMachineBehaviour {
	[SerializeField] private int checkpoint;
	[SerializeField] private bool checkQuest;
	[SerializeField] private int stepID;
	[SerializeField] private string stepName = "";

	protected override void EnterState() {
		ManagerSingleton<FTUEManager>.instance.SetCheckpoint(checkpoint, stepID, stepName, checkQuest, b => { });
	}
}

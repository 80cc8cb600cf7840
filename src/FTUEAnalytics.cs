/*
 * Sends the step's analytics ID and name to the FTUE manager when the state exits, not when it is
 * entered.
 */
using UnityEngine;

public class FTUEAnalytics : RainierStateMachineBehaviour {
	[Header("This needs to be on a node with an exit condition")]
	[SerializeField] private int stepID;
	[SerializeField] private string stepName = "";

	protected override void ExitState() {
		ManagerSingleton<FTUEManager>.instance.SendFTUEAnalytics(stepID, stepName);
	}
}

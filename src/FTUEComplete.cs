/// <summary>
/// Ends the first-time user experience through the FTUE manager on entering the state.
/// </summary>
public class FTUEComplete : RainierStateMachineBehaviour {
	protected override void EnterState() {
		ManagerSingleton<FTUEManager>.instance.EndFTUE();
	}
}

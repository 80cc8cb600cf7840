/// <summary>
/// On entry, tells FTUEManager to wait for game over; it never advances itself.
/// </summary>
public class FTUEWaitForGameOver : RainierStateMachineBehaviour {
    protected override void EnterState() {
        ManagerSingleton<FTUEManager>.instance.SetWaitForGameOver();
    }
}

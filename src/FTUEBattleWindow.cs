/// <summary>
/// On entering its state, asks FTUEManager to change the battle text; it never calls NextState.
/// </summary>
public class FTUEBattleWindow : RainierStateMachineBehaviour {
    protected override void EnterState() {
        ManagerSingleton<FTUEManager>.instance.ChangeBattleText();
    }
}

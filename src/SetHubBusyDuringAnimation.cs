using UnityEngine;

public class SetHubBusyDuringAnimation : StateMachineBehaviour
{
    private const string HUBBUSYANIMATION_ID = "HubBusyAnimation";

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The hub is marked busy when this animation state is entered; the id must match the one that
        // clears it.
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(true, HUBBUSYANIMATION_ID);
    }
}

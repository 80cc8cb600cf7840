using UnityEngine;

public class SetHubBusyDuringAnimation : StateMachineBehaviour
{
    private const string HUBBUSYANIMATION_ID = "HubBusyAnimation";

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The hub is marked busy when this animation state is left; the id must match the one that
        // clears it.
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(true, HUBBUSYANIMATION_ID);
    }
}

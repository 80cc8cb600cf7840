using UnityEngine;

public class SetHubNotBusyAfterAnimation : StateMachineBehaviour
{
    private const string HUBBUSYANIMATION_ID = "HubBusyAnimation";

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Clears the busy flag using the same id as SetHubBusyDuringAnimation, so the two must
        // stay in sync.
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, HUBBUSYANIMATION_ID);
    }
}

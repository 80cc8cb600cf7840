/*
 * State behaviour that changes navigation on the social screen button controller, on either
 * entering or exiting its state as whenToTrigger picks. DisableNavExceptHome calls OnlyAllowHome;
 * EnableAllNav unblocks the buttons and clears focus. On entry with hasExitCondition set it
 * advances at once; the exit path never advances.
 */
using UnityEngine;


public class FTUEDisableShopBack : RainierStateMachineBehaviour
{
    [SerializeField]
    private FTUEDisableShopBack.NavState navState;
    [SerializeField]
    private FTUEDisableShopBack.OnState whenToTrigger;
    /// <summary>
    /// Shown only for OnEnter, since the exit path never reads it.
    /// </summary>
    [SerializeField]
    [DrawIf("whenToTrigger", FTUEDisableShopBack.OnState.OnEnter)]
    private bool hasExitCondition = true;

    protected override void EnterState()
    {
        if (this.whenToTrigger != FTUEDisableShopBack.OnState.OnEnter)
            return;
        this.ChangeButtonState();
        if (!this.hasExitCondition)
            return;
        this.NextState();
    }

    protected override void ExitState()
    {
        if (this.whenToTrigger != FTUEDisableShopBack.OnState.OnExit)
            return;
        this.ChangeButtonState();
    }

    private void ChangeButtonState()
    {
        // Does nothing if the manager, main menu controller or social screen button controller is
        // missing.
        if (!(ManagerSingleton<RainierManager>.instance != null) || !(ManagerSingleton<RainierManager>.instance._mainMenuController != null) || !(ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController != null))
            return;
        if (this.navState == FTUEDisableShopBack.NavState.DisableNavExceptHome)
            ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController.OnlyAllowHome();
        else if (this.navState == FTUEDisableShopBack.NavState.EnableAllNav)
        { 
            ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController.UnblockButtons();
            ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController.Unfocus();
        }
    }

    private enum NavState {
        DisableNavExceptHome,
        EnableAllNav,
    }

    private enum OnState {
        OnEnter,
        OnExit,
    }
}

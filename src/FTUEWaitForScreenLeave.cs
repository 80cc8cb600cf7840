/*
 * Restricts social navigation to Home, then waits on AnywhereCoroutine until the menu navigation's
 * current screen changes, clears focus and advances. Leaving the state unblocks the buttons.
 */
using System.Collections;


public class FTUEWaitForScreenLeave : RainierStateMachineBehaviour
{
    protected override void EnterState()
    {
        LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(this.WaitForScreenChange());
    }

    protected override void ExitState()
    {
        ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController.UnblockButtons();
    }

    private IEnumerator WaitForScreenChange()
    {
        // Runs during entry itself, as StartCoroutine executes up to the first yield.
        ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController.OnlyAllowHome();
        MainMenuNavigation nav = ManagerSingleton<RainierManager>.instance._mainMenuController.navigation;
        // The starting screen is captured before the loop, so a change to any other screen ends
        // the wait.
        HUBScreenController currentScreen = nav.currentScreen;
        while (currentScreen == nav.currentScreen)
            yield return null;
        ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController.Unfocus();
        this.NextState();
    }
}

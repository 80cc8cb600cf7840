/*
 * Opens the main-menu screen chosen in the inspector when the state is entered, then waits for
 * navigation to finish before advancing. The work runs as a coroutine on AnywhereCoroutine,
 * polling the menu's navBusy flag once per frame.
 */
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;


public class FTUEOpenScreen : RainierStateMachineBehaviour
{
    [SerializeField]
    private FTUEOpenScreen.ScreenType screen;

    protected override void EnterState() => AnywhereCoroutine.Instance.StartCoroutine(this.Delay());

    private IEnumerator Delay()
    {
        MainMenuController menu = ManagerSingleton<RainierManager>.instance._mainMenuController;

        // A value without a case opens nothing but still waits and advances.
        switch (this.screen)
        {
            case FTUEOpenScreen.ScreenType.Play:
                menu.OpenPlayScreen();
                break;
            case FTUEOpenScreen.ScreenType.Deck:
                menu.OpenDeckSelect();
                break;
            case FTUEOpenScreen.ScreenType.Social:
                menu.OpenSocial();
                break;
            case FTUEOpenScreen.ScreenType.Shop:
                menu.OpenShop();
                break;
            case FTUEOpenScreen.ScreenType.ExpansionChallenge:
                menu.OpenExpansionChallenge();
                break;
        }

        // NextState runs only once navBusy is false.
        while (menu.navBusy)
            yield return null;
        this.NextState();
    }

    /// <summary>
    /// Unity stores enum fields by number, so reordering these members changes which screen
    /// existing assets open.
    /// </summary>
    public enum ScreenType
    {
        Play,
        Deck,
        Social,
        Shop,
        ExpansionChallenge,
    }
}

/*
 * Two button handlers each run a fade-out-and-in transition that loads a named scene, one for the
 * front-end menu and one for the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RankedScreenInfoButtonActions:MonoBehaviour
{

    public void InfoButtonAction()
    {      
        // The scene load is passed as a callback, so it runs inside the fade.
        ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(TransitionType.FadeInOut,
            () => { SceneManager.LoadScene("Front_End_Menu"); },
            0.1f, 0.1f);      
   
    }
    public void GoBackToMainMenu()
    {      
        ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(TransitionType.FadeInOut,
            () => { SceneManager.LoadScene("MainMenu_3"); },
            0.1f, 0.1f);      
         
    }

}

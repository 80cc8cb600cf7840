using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using SharedLogicUtils;
using UnityEngine;

// Inherit this script and create child class for different screen device configuration
public class MainMenuNavigation_P : MainMenuNavigation {
    #region Public and Inspector Variables
    [Header("References")]
    [SerializeField] private Canvas inactiveCanvas; //Disable this canvas when not in use to prevent drawing an invisible canvas
    [SerializeField] private MainMenuNavigationScreenHolder screenHolderA;
    [SerializeField] private MainMenuNavigationScreenHolder screenHolderB;
    public AnimationCurve inAlpha;
    public AnimationCurve inScale;
    public AnimationCurve outAlpha;
    public AnimationCurve outScale;
    #endregion

    #region Private Variables

    private Stack<HUBScreenController> previousScreens = new Stack<HUBScreenController>();
    private bool holderToggle; // Toggle between the two screen holders

    #endregion    
    /// <summary>
    /// Only the holder currently in use is checked, so navigation can start while the other holder
    /// is still fading out.
    /// </summary>
    public bool canNavigate { // Does not allow navigation while screens are transitioning in/out
        get {
            return !this.currentScreenHolder.inTransition;
        }
    }
    private MainMenuNavigationScreenHolder currentScreenHolder {
        get {
            // The toggle starts false, so the first screen shown goes into holder A.
            return holderToggle ? screenHolderA : screenHolderB;
        }
    }
    public int screenCount {
        get {
            return previousScreens.Count;
        }
    }
    [Header("Transitions Variables")]
    public float inDurationInSeconds = 0.2f;
    public float outDurationInSeconds = 0.2f;

    #region Navigation

    public override void Initialize(MainMenuController controller, HUBScreenController[] screens) {
        base.Initialize(controller, screens);

        // Initalize all the screens
        foreach (var screen in screens) {
            if (screen == null) {
                continue;
            }
            // A screen that throws during setup is skipped, so the rest still initialize.
            try {
                screen.Initialize();
            } catch (Exception) {

            }
        }

        // Disable the inactive Canvas and move to the first screen
        inactiveCanvas.enabled = false;
        // An empty screens array throws here.
        GoToScreen(screens[0]);
    }

    private void ToggleScreenHolder() {
        holderToggle = !holderToggle;
    }

    //----------------------MAIN NAV FUNCTIONS----------------------------
    public override void GoToScreen(HUBScreenController nextScreen) {
        var prev = currentScreen;

        // Do not allow navigation to the same screen
        if (prev == nextScreen) {
            return;
        }

        // Do not allow navigation while transitioning or when the screen refuses entry
        if (currentScreenHolder.inTransition || !nextScreen.CanEnter()) {
            return;
        }

        // Animate out the old screen
        if (prev != null) {
            // The outgoing screen is hidden on the current holder before the toggle, so the new
            // screen goes into the other holder.
            HideGroup(prev, nextScreen);
            // Forward navigation pushes history; BackOutToScreen never pushes, so going back does
            // not grow the stack.
            previousScreens.Push(prev);
        }

        // Animate in the new screen
        ToggleScreenHolder();
        currentScreen = nextScreen;
        try {
            ShowGroup(nextScreen, prev);
        } catch (Exception) {

        }
    }

    public override void GoToPreviousScreen() {
        // CanExit gets this method as a callback, so a screen that refuses can retry the back step
        // later.
        if (previousScreens.Count > 0 && this.canNavigate && currentScreen.CanExit(this, GoToPreviousScreen)) {
            BackOutToScreen(previousScreens.Pop());
        }
    }

    public override void GoToHomeScreen() {
        if (previousScreens.Count > 0 && this.canNavigate && currentScreen.CanExit(this, GoToHomeScreen)) {
            HUBScreenController screen = previousScreens.Pop();

            // Pops down to the bottom entry, the first screen shown, and empties the history.
            while (previousScreens.Count > 0) {
                screen = previousScreens.Pop();
            }

            BackOutToScreen(screen);
        }
    }

    private void BackOutToScreen(HUBScreenController nextScreen) {

        // This repeats the caller's check, so the history already popped by the caller is not
        // restored when this returns early.
        if (!canNavigate) {
            return;
        }

        HideGroup(currentScreen, nextScreen);
        ToggleScreenHolder();
        // currentScreen is still the outgoing screen here, so it is passed as the previous screen
        // before being replaced.
        ShowGroup(nextScreen, currentScreen);

        currentScreen = nextScreen;
    }

    //-------------------UTILITY FUNCTIONS------------------------
    private void ShowGroup(HUBScreenController screen, HUBScreenController previousScreen, bool snap = false) {
        // The holder is filled before OnActivate runs, so the screen is already parented and
        // animating when it activates.
        currentScreenHolder.SetScreen(screen);
        currentScreenHolder.Animate(screen, inDurationInSeconds, inAlpha, inScale, false, snap);
        RefreshNavBar();
        try {
            screen.OnActivate(previousScreen);
        } catch (Exception) {

        }
    }
    private void HideGroup(HUBScreenController screen, HUBScreenController nextScreen, bool snap = false) {
        try {
            screen.OnDeactivate(nextScreen);
        } catch (Exception) {

        }
        // Release on complete hands the screen back to its old parent once it has faded out.
        currentScreenHolder.Animate(screen, outDurationInSeconds, outAlpha, outScale, true, snap);
    }

    private void RefreshNavBar() {
        // Make sure the navbar doesn't go missing mid-game
        if (controller == null || controller.globalObjects.navBar == null) {
            return;
        }
        // Show the back button only if there's more than one page deep
        if (previousScreens.Count > 0) {
            // With one entry in history the bar shows but without the back button; with none it is
            // hidden.
            controller.globalObjects.navBar.Show(previousScreens.Count > 1);
        } else {
            controller.globalObjects.navBar.Hide(false);
        }
    }

    #endregion
} //end class

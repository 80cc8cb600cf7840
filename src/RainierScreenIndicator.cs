/*
 * Runs one tutorial step on a menu screen as a state-machine state. EnterState starts a coroutine
 * that picks the screen's MenuButtonController, asks it to focus an element with the guidance
 * image settings, can wait for an earlier focus or for an overlay to open, and then hooks Unblock
 * onto the focused buttons, input fields and toggles. Unblock runs once per entry. It blocks input
 * again and waits on the first configured condition before ClearListener moves to the next state
 * and removes those hooks. Subclasses set the flags and wait targets through the protected setters
 * and can override GetElementPos and GetAlt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Coroutines;
using Rainier;

public class RainierScreenIndicator : RainierStateMachineBehaviour
{
    //the element you are going to interact with
    public enum ScreenType
    {
        Play,
        Deck,
        Social,
        Shop,
        ExpansionChallenge,
        Popup,
        DeckEditor,
        ItemGrant,
        RewardsPopup
    }

    private List<Selectable> focusedElements;

    /// <summary>
    /// Chooses which button controller focuses the element and is passed on to step data
    /// validation.
    /// </summary>
    protected ScreenType screenType;
    private bool transition = false;//do you need to wait for transition in nav
    private bool yieldFocus = false;
    private UnityEngine.Coroutine enterStateCoroutine;
    /// <summary>
    /// Listeners on several elements can all fire, so this flag keeps Unblock to one run per entry.
    /// EnterState clears it.
    /// </summary>
    private bool unblockPending;
    private Button drawerButton;
    private AnimatedSetActive _animatedSetActive;
    private bool focusOnly;
    private bool noClick = false;
    private bool pageDrag;
    private HUBScreenController yieldScreen;
    private OverlayScreenGroup yieldOverlayClose;
    private OverlayScreenGroup yieldOverlayOpen;

    [SerializeField]
    private FTUEGuidanceImage guidanceImageSettings = new FTUEGuidanceImage();

    private MenuButtonController menuButtonController;

    protected override void EnterState()
    {
        unblockPending = false;
        // The handle is kept so that ExitState and ForceClearListener can stop the coroutine
        // before it hooks listeners.
        enterStateCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(EnterStateWait());
    }

    private IEnumerator EnterStateWait()
    {

        menuButtonController = GetFtueButtonController(screenType);
        if (menuButtonController != null)
        {
            menuButtonController.Focus(GetElementPos(), guidanceImageSettings, GetAlt(), focusOnly, this);

            //close popup FTUE
            if (menuButtonController.CheckAndClearBypass())
            {
                yield break;
            }

            if (yieldFocus)//wait for some prior element focus
            {
                // Polls once per frame until the controller has a focused element.
                while (menuButtonController.previousElement == null)
                {
                    yield return null;
                }
            }
            if (yieldOverlayOpen)
            {
                yield return WaitForOverlayOpen();
            }
            if (!focusOnly)//so you can leave yourself stuck on a focus step without doing anything. you need an element that can remove the blocker though
            {
                // focusedElements comes from the controller's element list and is what
                // ClearListener later unhooks.
                focusedElements = menuButtonController.previousElement.elements;//keep copy of focused elements to remove persistant data on exit
                if (!noClick)
                {
                    // The string and bool overloads of Unblock exist so that onSubmit and
                    // onValueChanged can call it.
                    foreach (Selectable selectable in focusedElements)//add unblock to each element
                    {
                        Button button;
                        TMPro.TMP_InputField input;
                        Toggle toggle;

                        if ((button = selectable as Button) != null)
                        {
                            button.onClick.AddListener(Unblock);
                        }
                        else if ((input = selectable as TMPro.TMP_InputField) != null)
                        {
                            input.onSubmit.AddListener(Unblock);
                        }
                        else if ((toggle = selectable as Toggle) != null)
                        {
                            toggle.onValueChanged.AddListener(Unblock);
                        }
                    }
                }
            }
        }
        // Input reopens only after the listeners are in place. When no controller matches, nothing
        // is focused or hooked, so the step advances only through a direct Unblock or
        // ForceClearListener call.
        ManagerSingleton<OverlayManager>.instance.BlockInput(false);//open up nav and title bar as we are starting ftue immediately
        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(true);

        enterStateCoroutine = null;

        CheckIfFtueStateDataIsAvailable(screenType);

    }

    /// <summary>
    /// Every defined ScreenType has a case. The result is null only when the singleton's field is
    /// null, and EnterStateWait skips focusing in that case.
    /// </summary>
    private MenuButtonController GetFtueButtonController(ScreenType screen)
    {
        MenuButtonController buttonController = null;
        switch (screen)
        {
            case ScreenType.Play:
                buttonController = ManagerSingleton<RainierManager>.instance._mainMenuController.playScreenButtonController;
                break;
            case ScreenType.Deck:
                buttonController = ManagerSingleton<RainierManager>.instance._mainMenuController.deckScreenButtonController;
                break;
            case ScreenType.Social:
                buttonController = ManagerSingleton<RainierManager>.instance._mainMenuController.socialScreenbuttonController;
                break;
            case ScreenType.Shop:
                buttonController = ManagerSingleton<RainierManager>.instance._mainMenuController.shopScreenButtonController;
                break;
            case ScreenType.ExpansionChallenge:
                buttonController = ManagerSingleton<RainierManager>.instance._mainMenuController.challengeScreenButtonController;
                break;
            case ScreenType.Popup:
                buttonController = ManagerSingleton<RainierManager>.instance._popupButtonController;
                break;
            case ScreenType.DeckEditor:
                buttonController = ManagerSingleton<RainierManager>.instance._mainMenuController.deckEditorScreenButtonController;
                break;
            case ScreenType.ItemGrant:
                buttonController = ManagerSingleton<OverlayManager>.instance.itemGrantButtonController;
                break;
            case ScreenType.RewardsPopup:
                buttonController = ManagerSingleton<OverlayManager>.instance.rewardsPopupButtonController;
                break;
            default:
                break;
        }

        return buttonController;
    }

    private void CheckIfFtueStateDataIsAvailable(ScreenType screen)
    {
        ManagerSingleton<FTUEManager>.instance.ValidateFtueStepData(screen);
    }

    /// <summary>
    /// A focus-only step hooks no element that would call Unfocus, so the focus is released here.
    /// Input is blocked again for whatever comes next.
    /// </summary>
    protected override void ExitState()
    {
        if (enterStateCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(enterStateCoroutine);
            enterStateCoroutine = null;
        }
        if (focusOnly && menuButtonController)//shut down non blocking focus elements if no click
        {
            menuButtonController.Unfocus();
        }
        ManagerSingleton<OverlayManager>.instance.BlockInput(true);//reclose non transition blocker
        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(false);
    }

    /// <summary>
    /// The default 0 is passed to Focus as the element position; subclasses override it to pick
    /// another element.
    /// </summary>
    protected virtual int GetElementPos()
    {
        return 0;
    }

    protected virtual string GetAlt()
    {
        return "";
    }
	//choices for additional interactions
    private void Unblock(string result)
    {
        Unblock();
    }

    private void Unblock(bool choice)
    {
        Unblock();
    }
	//at the start of end of the ftue wait for something to happen, await important element to come back on screen or play with existing nav data  
    public void Unblock()
    {
        if (unblockPending)
        {
            return;
        }
        unblockPending = true;
        ManagerSingleton<OverlayManager>.instance.BlockInput(true);
        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(false);

        if (drawerButton)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForDrawer());
            return;
        }
        if (yieldScreen)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForScreen());
            return;
        }
        if (yieldOverlayClose)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForOverlayClose());
            return;
        }
        if (transition)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForTransition());
            return;
        }
        if (_animatedSetActive)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForAnimationToBeVisibleAndIdle());
            return;
        }
		if(pageDrag)
		{
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForPageDrag());
            return;
		}
        ClearListener();
    }

    /// <summary>
    /// Stopping the enter coroutine first keeps it from hooking listeners onto a step that has
    /// already advanced.
    /// </summary>
    public void ForceClearListener()
    {
        if (enterStateCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(enterStateCoroutine);
            enterStateCoroutine = null;
        }

        ClearListener();
    }

    /// <summary>
    /// focusedElements is still null when this entry was focus-only or had no controller, so only
    /// NextState runs.
    /// </summary>
    private void ClearListener()
    {
        //remove all listeners
        NextState();

        if (focusedElements == null)
        {
            return;
        }

        foreach (Selectable selectable in focusedElements)
        {
            if (selectable != null)
            {
                Button button;
                TMPro.TMP_InputField input;
                Toggle toggle;

                if ((button = selectable as Button) != null)
                {
                    button.onClick.RemoveListener(Unblock);
                }
                else if ((input = selectable as TMPro.TMP_InputField) != null)
                {
                    input.onSubmit.RemoveListener(Unblock);
                }
                else if ((toggle = selectable as Toggle) != null)
                {
                    toggle.onValueChanged.RemoveListener(Unblock);
                }
            }
        }
    }
	//wait out all nav related data
    private IEnumerator WaitForTransition()
    {
        MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
        while (mainMenuController.navBusy)
        {
            yield return null;
        }
        ClearListener();
    }
	//wait for animatedSetActive animation to be visible and idle.
    private IEnumerator WaitForAnimationToBeVisibleAndIdle()
    {
        if (_animatedSetActive)
        {
            while (!_animatedSetActive.IsAnimationVisibleAndIdle())
            {
                yield return null;
            }
        }
        ClearListener();
    }
	//used for the step of needing a specific screen actively being open like replay
    private IEnumerator WaitForScreen()
    {
        MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
        MainMenuNavigation_P navigation = mainMenuController.navigation;
        // Both conditions must hold at once: navigation is idle and the wanted screen is current.
        while (mainMenuController.navBusy || navigation.currentScreen != yieldScreen)
        {
            yield return null;
        }
        ClearListener();
    }
	//a redundant step atm but useful for an ftue step type.
    private IEnumerator WaitForOverlayClose()
    {
        OverlayManager manager = ManagerSingleton<OverlayManager>.instance;
        // The first loop waits until the overlay becomes current and the second until it stops
        // being current, so an overlay that has not opened yet is not taken as closed.
        while (!manager.IsCurrentOverlay(yieldOverlayClose))//someone open close
        {
            yield return null;
        }
        while (manager.IsCurrentOverlay(yieldOverlayClose))//wait for close
        {
            yield return null;
        }

        ClearListener();
    }

	private IEnumerator WaitForOverlayOpen()
    {
        OverlayManager manager = ManagerSingleton<OverlayManager>.instance;
        while (!manager.IsCurrentOverlay(yieldOverlayOpen))//wait for open
        {
            yield return null;
        }
    }
	//any sort of page drag when the above ones dont work
	private IEnumerator WaitForPageDrag()
	{
		// The drag manager is always taken from the shop screen, whatever screenType this step
		// uses.
		ShopBuilder shopScreenController = ManagerSingleton<RainierManager>.instance._mainMenuController.shopScreenController.builder;
	
		PageDragManager drag = shopScreenController.GetPageDragManager();

        while (drag.isAnimating)
        {
            yield return null;
        }
        ClearListener();
	}
	//waits for draggable to completely open with any animation idles
    private IEnumerator WaitForDrawer()
    {
        if (drawerButton)
        {
            // The drawer is found as the first persistent onClick target of the button. If that
            // target is not a DraggableDrawer, there is no wait.
            DraggableDrawer drag = drawerButton.onClick.GetPersistentTarget(0) as DraggableDrawer;
            if (drag != null)
            {
                while (drag.IsDraggingOrTransitioning())
                {
                    yield return null;
                }
            }
        }

        ClearListener();
    }

    /// <summary>
    /// These setters only store the values that EnterStateWait, Unblock and ExitState read, so they
    /// need to be called before those run.
    /// </summary>
    protected void SetDrawer(Button drawer)
    {
        drawerButton = drawer;
    }

    protected void SetAnimatedSetActive(AnimatedSetActive newAnimatedSetActive)
    {
        _animatedSetActive = newAnimatedSetActive;
    }

    protected void SetTransition(bool b)
    {
        transition = b;
    }

    protected void SetYieldFocus(bool b)
    {
        yieldFocus = b;
    }

    protected void SetFocusOnly(bool b)
    {
        focusOnly = b;
    }

    protected void SetNoClick(bool b)
    {
        noClick = b;
    }

    protected void SetPageDrag(bool b)
    {
        pageDrag = b;
    }

    protected void SetWaitForScreen(HUBScreenController screenController)
    {
        yieldScreen = screenController;
    }

    protected void SetWaitForOverlayClose(OverlayScreenGroup overlay)
    {
        yieldOverlayClose = overlay;
    }

    protected void SetWaitForOverlayOpen(OverlayScreenGroup overlay)
    {
        yieldOverlayOpen = overlay;
    }
}

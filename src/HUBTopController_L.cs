/*
 * Drives the top HUD bar: it shows the currency numbers, opens and closes the overflow menu, moves
 * the settings button, and switches between persistent navigation tabs. Each
 * PersistentNavButtonGroup pairs a button with a destination HUBGroupController. A one-time setup
 * builds a lookup from destination to group and wires each button's click to the tab switch. A
 * switch goes ahead only when navigation is allowed, the tab is not already current, the parent
 * navigation can navigate, the destination can enter and the main menu is not busy. The current
 * destination's CanExit then either allows the switch at once or receives a callback to finish it
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using TMPro;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HUBTopController_L : HUBGroupController
{

    private const string HUBTOPCONTROLLER_ID = "HubTopController";
    
    /// <summary>
    /// The first entry becomes the default tab. Destinations must be distinct and non-null, because
    /// ToDictionary throws on duplicate or null keys.
    /// </summary>
    [SerializeField] private List<PersistentNavButtonGroup> persistentNavButtons = new ();
    
    [SerializeField] private Transform hudParent;
    
    [SerializeField] private Transform settingsButton;
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private TextMeshProUGUI softCurrencyText;
    [SerializeField] private TextMeshProUGUI hardCurrencyText;
    [SerializeField] private HUBOverflowMenuController_L overflowMenu;

    [SerializeField]
    [RequiredDecorator("parent navigation")]
    private MainMenuNavigation_L mainMenuNav;

    /// <summary>
    /// The tab whose group is active. BusyNavigation relies on it already being set when it
    /// deactivates the old tab.
    /// </summary>
    private PersistentNavButtonGroup currentNav;
    private Dictionary<HUBGroupController, PersistentNavButtonGroup> navPartsByHudGroup;
    /// <summary>
    /// Guards the setup so it runs only once. Public entry points call the setup first because they
    /// can run before Start.
    /// </summary>
    private bool navReady;

    /// <summary>
    /// Public switch; when false, every tab change is refused.
    /// </summary>
    public bool allow = true;

    protected override void Start()
    {
        SetupPersistentNavIfNotready();
        base.Start();
    }

    public void ShowOverflowMenu()
    {
        overflowMenu.Show();
    }

    public void DismissOverflowMenu()
    {
        overflowMenu.Dismiss();
    }

    /// <summary>
    /// A null or destroyed transform fails Unity's bool check, so the button goes back under
    /// hudParent.
    /// </summary>
    public void ReparentOverflow(Transform newParent = null)
    {
        if (newParent)
        {
            settingsButton.SetParent(newParent);
            return;
        }
        settingsButton.SetParent(hudParent);
    }
    
    public override void Initialize()
    {
        // Writes the fixed values 10 and 100 into the currency labels before marking the
        // controller initialized.
        SetSoftCurrencyText(10);
        SetHardCurrencyText(100);
        _isInitialized = true;
    }

    public void SetSoftCurrencyText(int val)
    {
        if (softCurrencyText)
        {
            softCurrencyText.text = val.ToString();
        }
    }

    public void SetHardCurrencyText(int val)
    {
        if (hardCurrencyText)
        {
            hardCurrencyText.text = val.ToString();
        }
    }

    public void UpdatePersistentNav(HUBGroupController navGroup)
    {
        SetupPersistentNavIfNotready();
        // Returns silently while the main menu is busy or when the group is not a persistent
        // destination.
        if (RainierManager.instance._mainMenuController.navBusy || !navPartsByHudGroup.ContainsKey(navGroup)) return;
        UpdatePersistentNav(navPartsByHudGroup[navGroup]);
    }

    private void UpdatePersistentNav(PersistentNavButtonGroup nav)
    {
        // The && chain short-circuits, so PersistentNavException runs only when allow is true.
        // When it runs, its screen deactivation happens even if a later check fails.
        var canNavigate = allow && PersistentNavException(nav) 
                                 && mainMenuNav.canNavigate 
                                 && nav.navDestination.CanEnter();
        if (RainierManager.instance)
        {
            canNavigate = canNavigate && !RainierManager.instance._mainMenuController.navBusy;
        }
        
        if (!canNavigate) return;

        var canSwapPersistent = true;
        if (currentNav && currentNav.navDestination)
        {
            // If CanExit returns false, nothing changes here; the finish function it receives lets
            // the switch complete later.
            canSwapPersistent = currentNav.navDestination.CanExit(null, MakeNavigationFinishFunction(nav));
        }
        
        if (canSwapPersistent) FinishNavigation(nav);
    }

    private bool PersistentNavException(PersistentNavButtonGroup nav)
    {
        if (nav.navDestination.GetType() == typeof(HUBPlayScreenController) 
            && mainMenuNav.currentScreen.GetType() == typeof(HUBLeagueTowerController))
        {
            mainMenuNav.currentScreen.Deactivate();
        }
        
        // Returns false for the tab that is already current, so clicking the active tab does
        // nothing.
        return nav != currentNav;
    }

    private Action MakeNavigationFinishFunction(PersistentNavButtonGroup nav)
    {
        return () => FinishNavigation(nav);
    }

    private void FinishNavigation(PersistentNavButtonGroup nav)
    {
        AnywhereCoroutine.Instance.StartCoroutine(BusyNavigation(nav));
    }

    private IEnumerator BusyNavigation(PersistentNavButtonGroup nav)
    {
        // Order matters: the old tab goes off, the new tab and its destination go on, and only
        // then is currentNav replaced.
        currentNav.Deactivate();
        nav.Activate();
        nav.navDestination.Activate();
        currentNav = nav;
        if (OverlayManager.instance)
        {
            OverlayManager.instance.CloseAllOverlays();
        }

        var mainMenuController = RainierManager.instance._mainMenuController;
        // The busy flag is keyed by this controller's ID and held until the parent navigation can
        // navigate and the new tab reports on. UpdatePersistentNav refuses while busy, so clicks
        // during the transition are ignored.
        mainMenuController.SetBusy(true, HUBTOPCONTROLLER_ID);
        while (!mainMenuNav.canNavigate || !currentNav.IsOn())
        {
            yield return null;
        }
        mainMenuController.SetBusy(false, HUBTOPCONTROLLER_ID);
    }

    private void SetupPersistentNavIfNotready()
    {
        if (navReady) return;
        
        // With an empty list, currentNav stays null and no tab is activated.
        if (!currentNav && persistentNavButtons.Count != 0) currentNav = persistentNavButtons[0];
        
        if (currentNav) currentNav.Activate();

        navPartsByHudGroup = persistentNavButtons.ToDictionary(e => e.navDestination, e => e);
        
        foreach (var nav in persistentNavButtons)
        {
            // Removes runtime listeners before wiring the click here. The foreach variable is a
            // fresh copy for each pass, so each lambda switches to its own group.
            nav.navButton.onClick.RemoveAllListeners();
            nav.navButton.onClick.AddListener(() => UpdatePersistentNav(nav));
            RefreshableListenerUtility.RefreshAttachedListeners(nav.navButton.gameObject);
        }

        navReady = true;
    }

    public bool IsNav(HUBGroupController navGroup)
    {
        SetupPersistentNavIfNotready();
        // True only when the group is a persistent destination and its tab is the current one.
        return navPartsByHudGroup.ContainsKey(navGroup) && currentNav == navPartsByHudGroup[navGroup];
    }
}

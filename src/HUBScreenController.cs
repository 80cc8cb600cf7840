/*
 * Full-screen hub panel whose Activate and Deactivate do not toggle visibility directly but route
 * through the main menu controller's navigation, which then calls OnActivate or OnDeactivate to
 * raise the inspector events. The controller is resolved lazily, first from the optional reference
 * provider and otherwise from the RainierManager singleton, and navigation only happens after
 * Initialize has run.
 */
using System;
using LANNOLIX.Coroutines;
using LANNOLIX.UI.Screens;
using UnityEngine;
using UnityEngine.Events;

public class HUBScreenController : HUBGroupController
{
    public RectTransform optionalAnimationHolder;

    [SerializeField, Tooltip("can use this to provide access to the main menu controller")]
    protected _Rainier.Scripts.Utils.ReferenceProvider.ComponentReferenceProvider referenceProvider = null;
   
    public UnityEvent OnActivateEvent;
    public UnityEvent OnDeactivateEvent;

    public enum ScreenToReopen
    {
        None = -1,
        Play,
        Social,
        Shop,
        DeckSelect,
        DeckEditor,
        LeagueTower,
        ExpansionChallenge,
    }

    protected MainMenuController mainMenuController;
    
    protected virtual bool _canSwipe { get { return false; } }
    protected virtual bool _showTopHud { get { return false; } }
    protected virtual bool _showBottomHud { get { return false; } }
    public virtual ScreenToReopen screenToReopen { get { return ScreenToReopen.Play; } }
    /// <summary>
    /// True when a subclass overrides _mainHubGroup with anything other than NONE.
    /// </summary>
    public bool IsTopLevelScreen => _mainHubGroup!=HUBMainGroups.NONE;

    public override void Activate()
    {
        // The request is ignored while navigation is locked or cannot navigate; this check is
        // skipped when the singleton is absent.
        if (ManagerSingleton<RainierManager>.instance && ManagerSingleton<RainierManager>.instance._mainMenuController.navBusy) { return; }

        if (_isInitialized)
        {
            SetMainMenuController();
            mainMenuController.navigation.GoToScreen(this);
        }
    }

    void SetMainMenuController()
    {
        if (mainMenuController == null)
        {
            if (referenceProvider != null)
            {
                referenceProvider.TryGetReference(out mainMenuController);
            }

            // Also reached when the provider holds no reference, since the out value is then left
            // null.
            if (mainMenuController == null)
            {
                mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
            }
        }
    }

    public override void Deactivate()
    {
        if (_isInitialized)
        {
            SetMainMenuController();
            mainMenuController.navigation.GoToPreviousScreen();
        }
    }

    public virtual void OnActivate(HUBGroupController prevGroup)
    {
        OnActivateEvent?.Invoke();
    }

    public virtual void OnDeactivate(HUBGroupController nextGroup)
    {
        OnDeactivateEvent?.Invoke();
    }

    public virtual void CycleMultiPress()
    {

    }

    public virtual bool CanSwipe()
    {
        return _canSwipe;
    }

    public override bool CanExit(MainMenuNavigation navigation, System.Action navigationAction)
    {
        return true;
    }

    public virtual void OnShow()
    {

    }
}

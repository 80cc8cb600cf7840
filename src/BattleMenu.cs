/*
 * Base behaviour for in-match menus stacked by a BattleMenuNavigation. Open pushes the menu onto
 * the navigator's history unless it is already open, then runs OnOpen. Close asks the navigator to
 * go back, and the navigator calls GoBack on the popped menu, which clears isOpen and runs
 * OnClose. The open, return and close hooks apply this menu's lock modifier and hand state to the
 * local player's hand, resolving INHERIT through the navigator's stack.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;

public class BattleMenu : MonoBehaviour, IMatchManagerCallbackListener, IServerActionSenderController
{
    #region External References
    public BattleMenuNavigation navigator;
    #endregion
    #region Designer Variables
    public HandFanController.HandState handState = HandFanController.HandState.HIDDEN;
    public HandFanController.HandLockModifier lockHand;

    [SerializeField] protected Vector2 backButtonPosition = Vector2.zero;
    [SerializeField] private bool showBackButtonGradient = false;
    #endregion

    private IRainierDynamicStringProvider _dynamicStringProvider;

    /// <summary>
    /// Built on first access from the localization, card database and game settings singletons,
    /// then cached for later reads.
    /// </summary>
    protected IRainierDynamicStringProvider dynamicStringProvider
    {
        get
        {
            if (_dynamicStringProvider == null)
            {
                _dynamicStringProvider = DynamicStringProviderFactory.CreateDynamicStringProvider(
                LocalizationManager.Instance, CardDatabaseManager.instance, GameSettingsEndpoint.instance);
            }
            return _dynamicStringProvider;
        }
    }

    public virtual bool MenuHasTemporaryCardOwner => false;
    public virtual bool AllowBigCardInspection => false;
    public virtual bool AllowDeepInspectionWhileOpen => false;
    public virtual bool AllowHoverInspectionWhileOpen => false;
    public virtual bool AllowEmotePanelWhileOpen => false;
    public virtual bool RemainOpenThroughBackgroundCardMotion => false;

    //menu state
    public bool isOpen { get; private set; }
    public bool pauseClose { get; private set; }

    public void Open()
    {
        // Read before registering, so this is the menu that was on top beforehand, or null if
        // there was none.
        BattleMenu OldMenu = navigator.CurrentMenu;
        // Reopening a menu that is already open skips the push, so it isn't stacked twice, but
        // OnOpen still runs again.
        if (!isOpen)
        {
            navigator.RegisterMenuHistory(this);
        }
        isOpen = true;
        OnOpen(OldMenu);
    }

    public Vector2 backButtonScreenPosition { get { return backButtonPosition; } }

    // This method is a hack to have a quick way of getting the main card of the menu if it exists, and also ONLY if BattleMenu can have Card3Ds.
    // In the current iteration of BattleMenu, none of the concrete implementations can have a Card3D, but in the future this could change.
    public virtual Card3D GetMainCard
    {
        get { return null; }
    }

    public virtual string AssociatedMessage => "";
    protected virtual BattleMenuCustomView CustomView => null;
    public virtual bool ShowBackButton => true;

    public bool ShowBackButtonGradient => ShowBackButton && showBackButtonGradient;

    public void Close()
    {
        // Only the top menu can close itself this way, and not while its own close pause is set.
        if (!pauseClose && navigator.CurrentMenu == this)
            navigator.GoBack();
    }

    /// <summary>
    /// NextMenu is the menu left on top after the pop, or null when the stack is now empty.
    /// </summary>
    public void GoBack(BattleMenu NextMenu)
    {
        isOpen = false;
        OnClose(NextMenu);

    }

    protected void CloseUntilOnTriggeringMenu()
    {
        MatchManager.instance.MenuNavigation.CloseUntilOnTriggeringMenu(this);
    }

    public virtual IEnumerator HandleNewOperationStart(MatchOperation runningOperation, MatchLogic.ActionModification runningActionMod)
    {
    	yield break;
    }

    protected virtual void OnOpen(BattleMenu PreviousMenu)
    {
        HandFanController LocalHand = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).hand;

        SetHandLock(LocalHand);
        // INHERIT takes the state of the topmost non-INHERIT menu in the history, or the
        // navigator's root state if there is none.
        LocalHand.SetHandState(handState == HandFanController.HandState.INHERIT ?
            navigator.GetNearestNonInheritedHandState() : handState);
    }

    /// <summary>
    /// Runs on the menu that is on top again after a pop, after the popped menu's OnClose, and
    /// re-applies this menu's lock and hand state.
    /// </summary>
    public virtual void OnReturn(BattleMenu PreviousMenu)
    {
        HandFanController LocalHand = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).hand;
        SetHandLock(LocalHand);
        LocalHand.SetHandState(handState == HandFanController.HandState.INHERIT ?
            navigator.GetNearestNonInheritedHandState() : handState);
    }

    public virtual void OnClose(BattleMenu NextMenu)
    {
        HandFanController player1Hand = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).hand;

        // Unity's object test, which is false for null or destroyed menus; with no menu left, the
        // hand is unlocked or expanded instead.
        if (NextMenu)
        {
            player1Hand.SetHandState(NextMenu.handState);
        }
        else
        {
            UndoHandLockThenSetState(player1Hand);
        }
    }

    public virtual void OnLeave(BattleMenu NextMenu)
    {
    }

    private void SetHandLock(HandFanController hand)
    {
        if (lockHand == HandFanController.HandLockModifier.LOCK)
        {
            hand.LockHand();
        }
        else if (lockHand == HandFanController.HandLockModifier.UNLOCK)
        {
            hand.UnlockHand();
        }
    }

    private void UndoHandLockThenSetState(HandFanController hand)
    {
        // A menu that locked the hand unlocks it and sets it to its last unlocked state; any other
        // menu leaves the hand EXPANDED.
        if (lockHand == HandFanController.HandLockModifier.LOCK)
        {
            hand.UnlockHand();
            hand.SetHandToLastUnlockedState();
        }
        else
        {
            hand.SetHandState(HandFanController.HandState.EXPANDED);
        }
    }

    /// <summary>
    /// Affects only Close on this menu, not GoBack calls made by the navigator.
    /// </summary>
    public void SetPauseClose(bool state)
    {
        pauseClose = state;
    }

    public void SetSenderInteractability(bool isActive)
    {
        // Null senders are skipped, and the custom view's senders are switched the same way when a
        // view exists.
        foreach (var sender in GetServerActionSenders())
        {
            sender?.SetInteractable(isActive);
        }

        BattleMenuCustomView view = CustomView;
        if (view)
        {
            foreach (var customSender in view.GetServerActionSenders())
            {
                customSender?.SetInteractable(isActive);
            }
        }
    }

    public virtual void RegisterCallbacks(MatchManager matchManager) {}

    public virtual IEnumerable<IServerActionSender> GetServerActionSenders()
    {
        yield break;
    }
}

/*
 * Holds the open battle menus on a stack whose top is the current menu. RegisterMenuHistory asks
 * the big-card hover menu to close, notifies the old top through OnLeave, pushes the new menu,
 * updates the back button, label and overlay, then raises OnMenuHistoryChange with Push. GoBack
 * pops the top, calls its GoBack with the menu beneath, calls OnReturn on that menu, refreshes or
 * hides the controls and raises Pop. CloseUntilOnTriggeringMenu and CloseAll repeat GoBack, and
 * the pauseClose flag blocks every pop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleMenuNavigation : MonoBehaviour
{
    #region Inspector References
    [SerializeField] private AnimatedSetActive navigationOverlayEnabler = null;
    [SerializeField] private RectTransform backBtnTransform = null;
    [SerializeField] private GameObject backBtnGradient = null;
    [SerializeField] private AnimatedSetActive backBtnLabelEnabler = null;
    [SerializeField] private HandFanController.HandState rootHandState;
    #endregion Inspector References

    #region Variables
    /// <summary>
    /// Enumeration runs from top to bottom, so lookups that take the first match find the most
    /// recently opened menu.
    /// </summary>
    private Stack<BattleMenu> MenuHistory = new Stack<BattleMenu>();
    private bool pauseClose;
    #endregion Variables

    #region Navigation Histroy
    public enum MenuHistoryOperationType { Push, Pop, Clear }
    public event System.Action<BattleMenu, MenuHistoryOperationType, BattleMenu> OnMenuHistoryChange;

    #region Stack Manipulation

    private void OnDestroy()
    {
        // Clear our listeners. Things may have outlived this object (because this object
        // is owned by MatchManager, which has a long lifespan), and cause a crash trying
        // to access this object after it was destroyed.
        OnMenuHistoryChange = null;
    }

    public void RegisterMenuHistory(BattleMenu showMenu)
    {
        if (MatchManager.instance.bigCardHoverMenu)
        {
            MatchManager.instance.bigCardHoverMenu.Close();
        }

        BattleMenu OldMenu = null;

        if (MenuHistory.Count > 0)
        {
            OldMenu = MenuHistory.Peek();
            // Called before the push, while the old menu is still current.
            OldMenu.OnLeave(showMenu);
        }

        MenuHistory.Push(showMenu);
        SetupBackButton(showMenu);

        navigationOverlayEnabler.Show();
        SetupLabel(showMenu);
        // Passes the previous top (null if there was none), the operation and the new top.
        OnMenuHistoryChange?.Invoke(OldMenu, MenuHistoryOperationType.Push, showMenu);
    }

    private void SetupBackButton(BattleMenu menu)
    {
        // Hidden in landscape matches, whatever the menu asks for.
        backBtnTransform.gameObject.SetActive(menu.ShowBackButton && !MatchManager.instance.IsLandscapeMatch);
        backBtnGradient.gameObject.SetActive(menu.ShowBackButtonGradient);
        backBtnTransform.anchoredPosition = menu.backButtonScreenPosition;
    }

    private void SetupLabel(BattleMenu menu)
    {
        // Only toggles the label; its text isn't set here.
        if (string.IsNullOrEmpty(menu.AssociatedMessage))
        {
            backBtnLabelEnabler.Hide();
            return;
        }

        backBtnLabelEnabler.Show();
    }
    #endregion

    #region Menu Query Methods
    public BattleMenu CurrentMenu
    {
        get
        {
            return MenuHistory.Count > 0 ? MenuHistory.Peek() : null;
        }
    }

    public bool IsCurrentMenuOfType<T>()
    {
        return IsAnyMenuOpen() && CurrentMenu is T;
    }

    public bool AreAnyMenusInStackOfType<T>()
    {
        return DoesAnyMenuInHistorySatisfyCondition((BattleMenu menuInStack) => { return menuInStack is T; });
    }

    public bool DoesAnyMenuInHistorySatisfyCondition(System.Func<BattleMenu, bool> condition)
    {
        return IsAnyMenuOpen() && MenuHistory.Any(condition);
    }
    #endregion

    #region Sequence Invocation
    public IEnumerator RunSequenceOnAllMenusInHistory(System.Func<BattleMenu, IEnumerator> menuSequence)
    {
        // Copied first so that sequences which open or close menus don't alter the stack being
        // enumerated; menus run top first.
        List<BattleMenu> currentMenus = new List<BattleMenu>(MenuHistory);

        foreach(var menu in currentMenus)
        {
            yield return menuSequence(menu);
        }
    }
    #endregion
    #endregion Navigation Histroy

    #region Navigator Controls
    public void GoBack()
    {
        if (MenuHistory.Count > 0 && !pauseClose)
        {
            BattleMenu OldMenu = null;
            BattleMenu LeaveMenu = MenuHistory.Peek();
            // Pop runs before the argument is read, so CurrentMenu here is the menu left
            // underneath, or null.
            MenuHistory.Pop().GoBack(CurrentMenu);

            if (MenuHistory.Count > 0)
            {
                OldMenu = MenuHistory.Peek();

                OldMenu.OnReturn(LeaveMenu);

                SetupBackButton(OldMenu);
                SetupLabel(OldMenu);
            }

            // The back button object keeps its last state when the stack empties.
            if (MenuHistory.Count == 0)
            {
                navigationOverlayEnabler.Hide();
                backBtnLabelEnabler.Hide();
            }

            // Passes the menu that left, the operation and the new top, or null if none remains.
            OnMenuHistoryChange?.Invoke(LeaveMenu, MenuHistoryOperationType.Pop, OldMenu);
        }
    }

    /// <summary>
    /// Leaves TriggeringMenu open on top; each unpaused GoBack pops exactly one menu, so the loop
    /// ends.
    /// </summary>
    public void CloseUntilOnTriggeringMenu(BattleMenu TriggeringMenu)
    {
        // If TriggeringMenu is not in the stack, every menu is closed. While close is paused
        // nothing is closed.
        while (MenuHistory.Count > 0 && !pauseClose)
        {
            //check if we have reached the menu that triggered this call
            if (TriggeringMenu == MenuHistory.Peek())
                return;
            //otherwise go back and clean it up
            GoBack();

        }
    }

    public void CloseAll()
    {
        // Same as above: while close is paused nothing is closed.
        while (MenuHistory.Count > 0 && !pauseClose)
        {
            GoBack();
        }
    }

    public bool IsAnyMenuOpen()
    {
        return MenuHistory.Count > 0;
    }
    #endregion Navigator Contros

    #region Accessibility
    /// <summary>
    /// The pause is set even without a back button; only the focus request needs the button.
    /// </summary>
    public void SetPauseClose(bool state, bool focus)
    {
        pauseClose = state;
        if (!backBtnTransform)
            return;

        if (focus)
            FocusBackButtonElement();
    }

    public HandFanController.HandState GetNearestNonInheritedHandState()
    {
        // With A (INHERIT, top), B (EXPANDED) and C (HIDDEN), B is found first and EXPANDED is
        // returned; an empty or all-INHERIT stack yields rootHandState.
        BattleMenu nonInheritedFromMenu = MenuHistory.FirstOrDefault(x => x.handState != HandFanController.HandState.INHERIT);

        if (nonInheritedFromMenu != null)
        {
            return nonInheritedFromMenu.handState;
        }

        return rootHandState;
    }

    private void FocusBackButtonElement()
    {
        FTUEMatchManager.Instance.SetFocusPosOnUI(backBtnTransform);
    }
    #endregion
}

/*
 * Base for prize-card overlay views. It records the parent menu and a SELECT, VIEW or CLOSED
 * state, delegates layout to subclasses and routes board-inspection leave and return to their hide
 * and show methods. Selection scrolls the list to the first filled prize slot after the subclass
 * setup, and inspection resets the scroll to the top before it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class PrizeSelectionOverlayCustomView : BattleMenuCustomView
{
    [SerializeField] protected GameObject screen;
    [SerializeField] private float autoScrollEdgeOffset = 10f;

    [SerializeField] private ScrollRect scrollableArea;

    protected PrizeCardSelectionMenu.PrizeState currState;
    protected PrizeCardSelectionMenu parentMenu;

    public void SetupForSelection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, int requiredNumPrizesToSelect, string message)
    {
        this.parentMenu = parentMenu;
        currState = PrizeCardSelectionMenu.PrizeState.SELECT;

        SetupPrizeSelection(parentMenu, titleLocID, prizes, requiredNumPrizesToSelect, message);

        // Runs after the subclass setup and uses the shared unmanaged runner for the scroll
        // coroutine.
        ScrollToShowFirstFullSlot(prizes, parentMenu.PrizeSlots, AnywhereCoroutine.Instance.unmanaged as CoroutineCommandRunner);
    }

    public void SetupForInspection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, Card3D firstNonemptyPrize)
    {
        ResetScrollContentToTop();

        this.parentMenu = parentMenu;
        currState = PrizeCardSelectionMenu.PrizeState.VIEW;

        SetupPrizeInspection(parentMenu, titleLocID, prizes, firstNonemptyPrize);
    }

    protected abstract void SetupPrizeSelection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, int requiredNumPrizesToSelect, string message);
    protected abstract void SetupPrizeInspection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, Card3D firstNonemptyPrize);

    protected abstract void HideMenuForBoardInspection();
    protected abstract void ShowMenuFromBoardInspection();

    public virtual void OnSubmitSelection() { }

    #region Prize Context Menu Helpers

    private void ResetScrollContentToTop()
    {
        scrollableArea.StopMovement();
        // StopMovement cancels leftover inertia first, and a normalized position of (1, 1) places
        // the vertical scroll at its top.
        scrollableArea.normalizedPosition = Vector2.one;
    }

    private void ScrollToShowFirstFullSlot(List<Card3D> slottedCards, IEnumerable<CardMover> slots, MonoBehaviour coroutineRunner)
    {
        // The predicate uses Unity's object truth test, so empty or destroyed entries are skipped:
        // for [null, null, A] the index is 2. That same position is then taken from slots, so both
        // sequences must line up.
        int firstFilledSlotIndex = slottedCards.FindIndex((Card3D card) => card);

        scrollableArea.SnapScrollToElement(slots.ElementAt(firstFilledSlotIndex).transform, autoScrollEdgeOffset, coroutineRunner);
    }

    #endregion

    public override void OnOpen(BattleMenu PreviousMenu) { }

    public override void OnClose(BattleMenu NextMenu)
    {
        // Subclasses that check for VIEW on close must do so before this line runs.
        currState = PrizeCardSelectionMenu.PrizeState.CLOSED;
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        if (NextMenu is BoardInspectionMenu)
        {
            HideMenuForBoardInspection();
        }
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is BoardInspectionMenu)
        {
            ShowMenuFromBoardInspection();
        }
    }
}

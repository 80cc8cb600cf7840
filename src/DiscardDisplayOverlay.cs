/*
 * Shows a grid of cards, titled with the discard pile key, and receives taps on them through
 * ReportSelection. A tapped card with active usable actions that is neither animating nor in
 * operation opens the AttackOverlay through its own mover; any other card opens card inspection.
 * While the grid is shown, cards with actions get a raised highlight render queue, which is reset
 * on close. IsAwaitingSelection is true from open until close.
 */
using System.Collections.Generic;
using _Rainier.Scripts.Decorators;
using MatchLogic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DiscardDisplayOverlay : BattleMenu, IBoardSelectionListener, IMultiCardDisplayOverlay
{
    [Header("Internal References"), FormerlySerializedAs("focusMenu"), SerializeField, RequiredDecorator("Used for Abilities able to be used from the Discard")] private AttackOverlay attackOverlay;
    [SerializeField, RequiredDecorator("Special Mover for when already in an Overlay")] private CardMover attackOverlayMover;
    [SerializeField] protected CardInspectionMenu cardInspectionMenu;
    [SerializeField] private AnimatedSetActive activeSetter;
    [SerializeField] private DiscardDisplayCustomView customView;
    [SerializeField] private Graphic uiAttackPanelBackgroundBlocker;
    /// <summary>
    /// Applied only to cards that have at least one active usable action.
    /// </summary>
    [SerializeField, Tooltip("Will set the card highlight material's RenderQueue for the cards in the Discard Pile. For cards with Actions that are able to be used from the Discard.")] private int overrideCardHighlightVfxRenderQueue = 3001;

    /// <summary>
    /// Set by ShowCardGridInspectionOverlay. OnClose reads its first element, so it must hold at
    /// least one card before the menu closes.
    /// </summary>
    private List<Card3D> grabbedCards;
    
    protected override BattleMenuCustomView CustomView
    {
        get { return customView; }
    }

    public override bool ShowBackButton => true;

    public bool IsAwaitingSelection { get; private set; }

    public void ReportSelection(Card3D selection)
    {
        // While the attack overlay is open, a tap only closes it and is not used as a selection.
        if (attackOverlay.isOpen)
        {
            attackOverlay.Close();
        }
        else
        {
            if (cardInspectionMenu.isOpen)
            {
                cardInspectionMenu.Close();
            }

            if (selection.cardInfo.activeUsableActions.Count > 0 &&
                (!selection.positioner.isAnimating && !selection.IsInOperation()))
            {
                if (uiAttackPanelBackgroundBlocker)
                {
                    // The blocker catches raycasts only while the attack overlay is up;
                    // OnAttackOverlayClosed switches it off again.
                    uiAttackPanelBackgroundBlocker.raycastTarget = true;
                }
                // Subscribed on each show and unsubscribed in the handler itself, so handlers do
                // not pile up across repeated shows.
                attackOverlay.OnCloseOverlay += OnAttackOverlayClosed;
                attackOverlay.Show(selection, attackOverlayMover, false);
            }
            else
            {
                cardInspectionMenu.Show(selection);
            }
        }
    }
    
    private void OnAttackOverlayClosed()
    {
        attackOverlay.OnCloseOverlay -= OnAttackOverlayClosed;

        if (uiAttackPanelBackgroundBlocker)
        {
            uiAttackPanelBackgroundBlocker.raycastTarget = false;
        }

        // Every menu closes only when the overlay closed through an action click whose action does
        // not suppress returning to its owner.
        if (attackOverlay.closedViaActionClick && !attackOverlay.ShouldSuppressReturnToOwner(attackOverlay.lastClickedActionName))
        {
            MonoSingleton<MatchManager>.instance.MenuNavigation.CloseAll();
        }
    }

    public void CloseAttackOverlay()
    {
        attackOverlay.Close();
    }

    public void ShowCardGridInspectionOverlay(List<Card3D> cardsToDisplay)
    {
        activeSetter.Show();
        grabbedCards = cardsToDisplay;
        foreach (Card3D card in grabbedCards)
        {
            // Taps on every shown card come to this overlay's ReportSelection.
            card.OverrideOwnerTapBehavior(this,false);
            if (card.cardInfo.activeUsableActions.Count > 0)
            {
                card.OverrideShaderRenderQueue(overrideCardHighlightVfxRenderQueue);
            }
        }

        customView.SetupDiscardDisplay(this, cardsToDisplay, "DiscardPileOverlayTitle");
        Open();
    }

    public void CloseInspectionGrid()
    {
        Close();
    }

    public bool IsInspectionGridOpen()
    {
        return isOpen;
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        // The reset uses the same condition as the override in ShowCardGridInspectionOverlay, so
        // only the cards that were raised are reset.
        foreach (Card3D card in grabbedCards)
        {
            if (card.cardInfo.activeUsableActions.Count > 0)
            {
                card.ResetRenderQueue();
            }
        }
        ((PlayerCardOwner)grabbedCards[0].owner).ClearSelectionRequest();
        activeSetter.Hide();
        customView.OnClose(NextMenu);
        base.OnClose(NextMenu);
        IsAwaitingSelection = false;
    }
    
    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);
        IsAwaitingSelection = true;
        customView.OnOpen(PreviousMenu);
    }
    
    public override void OnLeave(BattleMenu NextMenu)
    {
        base.OnLeave(NextMenu);
        customView.OnLeave(NextMenu);
        // The grid is not interactable while another menu is on top; OnReturn turns it back on.
        customView.SetUiInteractability(false);
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        base.OnReturn(PreviousMenu);
        customView.OnReturn(PreviousMenu);
        customView.SetUiInteractability(true);
    }
}

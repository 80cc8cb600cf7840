/*
 * Shows discard cards in a grid fixed in the scene instead of a runtime drawer.
 * SetupDiscardDisplay fills the grid, caches its card stacks and sets the header from the first
 * card's owner. SetCardsVisibility animates those cached stacks, so setup must come first. When a
 * CardInspectionMenu opens on top, the stacks and the hideable UI animate out, and they come back
 * when it closes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class DiscardDisplayCustomView_V : DiscardDisplayCustomView
{
    [SerializeField]
    FilteredCardGridModalOption cardGrid;
    [SerializeField]
    CardDisplayOverlayHeader overlayMessageBar;
    [SerializeField]
    AnimatedSetActive[] hideableUI; 

    private List<BasicUiStackMover> cardStacks;

    public override void OnOpen(BattleMenu PreviousMenu)
    {
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        cardGrid.Cleanup();
    }


    public override void OnLeave(BattleMenu NextMenu)
    {
        if (NextMenu is CardInspectionMenu)
        {
            SetCardsVisibility(false);
        }
    }
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is CardInspectionMenu)
        {
            // The message bar is enabled directly because it is not part of the hideableUI set.
            overlayMessageBar.gameObject.SetActive(true);
            SetCardsVisibility(true);
        }
    }

    public override void SetUiInteractability(bool isInteractable)
    {
        cardGrid.SetGroupToggleInteractibility(isInteractable);
    }

    public override void SetupDiscardDisplay(BattleMenu sourceMenu, List<Card3D> cards, string headerLocID)
    {
        var input = new FilteredCardGridModalOption.FilteredCardGridSetupData(cards, new Vector2(-1000f, 0), MoverType.DiscardDisplayOverlay, true);
        cardGrid.Setup(null, input);
        cardStacks = cardGrid.GetStacks();
        string playerName = NetworkMatchController.GetPlayerName(cards[0].playerID);
        // Indexing the first card means an empty list throws here.
        overlayMessageBar.SetupHeader(LocalizationManager.Instance.GetString(headerLocID), playerName, cards[0].playerID);
    }

    void CardFilter(List<Card3D> inputCards, out List<Card3D> passedFilter, out List<Card3D> failedFilter)
    {
        passedFilter = inputCards;
        failedFilter = new List<Card3D>();
    }

    public void SetCardsVisibility(bool isVisible)
    {
        // Stops any show or hide animation still running, so a reversed toggle does not overlap an
        // unfinished one; this stops every coroutine on this component.
        StopAllCoroutines();
        if (isVisible)
        {
            foreach (var stack in cardStacks)
            {
                // Showing restores each stack to the scale cached in initScale.
                StartCoroutine(CardPresetAnimations.SlotShowAnim(stack.MyRect, stack.initScale));
            }
            foreach (var ui in hideableUI)
            {
                ui.Show();
            }
        }
        else
        {
            foreach (var stack in cardStacks)
            {
                StartCoroutine(CardPresetAnimations.SlotHideAnim(stack.MyRect));
            }
            foreach (var ui in hideableUI)
            {
                ui.Hide();
            }
        }


    }
}

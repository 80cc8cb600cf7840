/*
 * Runs a vertical card selection as a modal drawer. SetupModalDrawer chooses the header text and
 * adds a confirm button that calls the overlay's SubmitClicked. It also adds one card-selection
 * section with downward drags and colors the message bar by whose cards are offered. The drawer
 * builder is kept so GetFirstCardAmongValidOptions can find the drawer's selection option later.
 * Leaving for or returning from card inspection runs slot animations and a scale and alpha
 * transition in place of the base behavior, while other menus go to the base class.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI that lets players interact with cards from a list of <see cref="EntityOption"/>s.
/// Presents a list of options in a bottom drawer.
/// Depending on the player's intentions, they can drag the cards into the drawer
/// or short-up-drag the card to move it on the row above.
/// </summary>
public class CardSelectionOverlayCustomView_V : EntitySelectionOverlayCustomView_V
{
    [Header("Big Card Transition Variables")]
    [SerializeField] private CanvasGroup ModalDrawerCanvas;
    /// <summary>
    /// The card that CardViewTransition scales between full size and zero.
    /// </summary>
    [SerializeField] private PositionCardInRect initiatingCard;
    
    /// <summary>
    /// Set by SetupModalDrawer and read by GetFirstCardAmongValidOptions, so setup has to run
    /// first.
    /// </summary>
    ModalDrawerBuilder targetModalContainer;

    protected override void SetupModalDrawer(PlayerSelection selection, ModalDrawerBuilder drawerBuilder)
    {
        targetModalContainer = drawerBuilder;
        
        CardSelectionOverlay cardOverlay = (CardSelectionOverlay)overlay;
        EntitySelection cardSelection = (EntitySelection)selection.variableSelection;
                
        Button.ButtonClickedEvent confirmButtonEvent = new Button.ButtonClickedEvent();
        confirmButtonEvent.AddListener(cardOverlay.SubmitClicked);
        
        string descriptionLocId;
        ModalDrawerSetupData drawerSetupData = null;
        // A custom loc ID is resolved to a final string and passed as headerName. The default path
        // passes a loc key plus a count argument instead.
        if (!string.IsNullOrEmpty(cardSelection.variableSelectionSettings.plLocID))
        {
            descriptionLocId = dynamicStringProvider.UpdateSelectionLocStrings(cardSelection.variableSelectionSettings.plLocID, cardSelection.locParams);
            drawerSetupData = new ModalDrawerSetupData(
                headerName: descriptionLocId,
                bottomButtonSetup: new BottomButtonSetup(true, "Global_Confirm", false, confirmButtonEvent),
                auxButtonSetup: GetBoardInspectionAuxSetup(overlay),
                blockerState: ModalElementContainer.BlockerState.BLOCK);   
        }
        else
        {
            // Only the first group's maxAmount is used, so at least one group is required. A
            // maxAmount of 2 gives "take_cards" with the argument 2.
            descriptionLocId = cardSelection.selectionGroups[0].maxAmount > 1 ? "take_cards" :  "take_card";
            drawerSetupData = new ModalDrawerSetupData(
                headerLocID: descriptionLocId,
                headerArgs: new object[] { cardSelection.selectionGroups[0].maxAmount },
                bottomButtonSetup: new BottomButtonSetup(true, "Global_Confirm", false, confirmButtonEvent),
                auxButtonSetup: GetBoardInspectionAuxSetup(overlay),
                blockerState: ModalElementContainer.BlockerState.BLOCK);            
        }

        // The drawer's one custom section is the card selection, and its cards may only be dragged
        // downward.
        List<ModalDrawerOption.ModalOptionSetupData> customSections = new List<ModalDrawerOption.ModalOptionSetupData>()
            { new CardSelectionModalOption.CardSelectionSetupData(cardOverlay, cardOverlay.DragController, cardSelection, BaseCardDrag.AllowedDragDirection.DOWN) };
        
        // The bar color comes from GetMessageBarStateForEntitySelection, which shows blue when any
        // option is the player's own card.
        messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(cardSelection.AllOptionIDs), descriptionLocId, null);
        drawerBuilder.SetupModalDrawer(drawerSetupData, customSections);
                
        // Disable LSR completion button if there are not enough cards
        cardOverlay.SetConfirmButtonInteractability();
    }
    /// <inheritdoc />
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        // Returning from card inspection shows the slots again and runs the transition with
        // turnOff true, so the card shrinks and the drawer fades back to full alpha. The slot
        // refresh and the base OnReturn are skipped.
        if (PreviousMenu is CardInspectionMenu)
        {
            SetSlotVisibility(true);
            StartCoroutine(CardViewTransition(true));
            return;
        }

        // For any other previous menu, each source slot re-checks whether it can be selected
        // before the base return runs.
        foreach (var slot in allSlots)
        {
            if (slot is CardSelectionSourceSlot cardSlot)
            {
                cardSlot.RefreshSelectability();
            }
        }
        base.OnReturn(PreviousMenu);
    }
    public override void OnLeave(BattleMenu NextMenu)
    {
        // Leaving for card inspection hides the slots and runs the reverse transition, and the
        // base OnLeave is not called.
        if (NextMenu is CardInspectionMenu)
        {
            SetSlotVisibility(false);
            StartCoroutine(CardViewTransition(false));
            return;
        }
        base.OnLeave(NextMenu);
    }
    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);
    }
    
    public void SetSlotVisibility(bool isVisible)
    {
        // This stops every coroutine on the component, including a running CardViewTransition. For
        // that reason, the callers start the transition only after calling this method.
        StopAllCoroutines();
        if (isVisible)
        {
            for (int i = 0; i < allSlots.Count; i++)
            {
                StartCoroutine(CardPresetAnimations.SlotShowAnim(allSlots[i].MyRect, allSlots[i].initScale));
            }
        }
        else
        {
            for (int i = 0; i < allSlots.Count; i++)
            {
                // Only active slots get the hide animation.
                if (allSlots[i].isActiveAndEnabled)
                {
                    StartCoroutine(CardPresetAnimations.SlotHideAnim(allSlots[i].MyRect));
                }
            }
        }
    }

    /// <summary>
    /// turnOff true shrinks the initiating card from full scale to zero and fades the drawer from the
    /// off target back to 1; false does the reverse.
    /// </summary>
    private IEnumerator CardViewTransition(bool turnOff)
    {
        // For example, with turnOff true and an off target of 0.3, the alpha runs from 0.3 to 1
        // while the scale runs from one to zero.
        float duration = MatchManager.instance.paths.durationToBC;
        float offTarget = MatchManager.instance.paths.prevMenuAlphaOffTarget;
        float startAlpha = turnOff ? offTarget : 1;
        float endAlpha = turnOff ? 1 : offTarget;
        Vector3 startScale = turnOff ? Vector3.one : Vector3.zero;
        Vector3 endScale = turnOff ? Vector3.zero : Vector3.one;
        // The drawer becomes interactable at the start when returning, and stops being
        // interactable at the start when leaving.
        ModalDrawerCanvas.interactable = turnOff;
        // Interpolates by t / duration using Time.smoothDeltaTime steps. If duration is zero or
        // less, the loop doesn't run.
        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            initiatingCard.transform.localScale = Vector3.Lerp(startScale, endScale, t / duration);
            ModalDrawerCanvas.alpha = Mathf.Lerp(startAlpha, endAlpha, t / duration);
            yield return null;
        }

        // The loop stops before t reaches duration, so the exact end values are set here.
        initiatingCard.transform.localScale = endScale;
        ModalDrawerCanvas.alpha = endAlpha;
    }

    public override void OnTimerExpired()
    {
        // Recalls a drag only when the drawer's first option is the card-selection option.
        if (customSelectionBuilder.Drawer.FirstDrawerOption is CardSelectionModalOption cardOption)
        {
            cardOption.RecallDrag();
        }
    }

    public override string GetFirstCardAmongValidOptions(List<EntityOption> options)
    {
        // Returns null when the drawer has no BaseSelectionModalOption or that option has no
        // sorted card provider.
        return targetModalContainer.Drawer.GetFirstDrawerOptionOfType<BaseSelectionModalOption>()?.GetSortedCardProvider()?.GetFirstCardAmongValidOptions(options);
    }
}

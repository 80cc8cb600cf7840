/*
 * Drives the portrait hand-selection screen. On setup it puts the hand controller into selection
 * with the valid options, builds a modal drawer and fills the message bar with a count-based or
 * custom string plus a submit action. Moving to or from card or big-card inspection runs a
 * scale-and-fade transition on a shared coroutine runner, while this component animates the
 * registered card slots in or out. Other menus fall through to the base board-inspection handling,
 * and the transition handle is kept so closing can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class HandSelectionOverlayCustomView_V : EntitySelectionOverlayCustomView_V
{
    [Header("Big Card transition variables")]
    [SerializeField] private CanvasGroup ModalDrawerCanvas;
    [SerializeField] private PositionCardInRect initiatingCard;

    // Cached function calls
    private HandSelectionOverlay handOverlay;
    private Coroutine transitioning;

    protected override void SetupModalDrawer(PlayerSelection selection, ModalDrawerBuilder drawerBuilder)
    {
        // The base class assigns overlay just before it calls this method, so handOverlay is only
        // valid from here on; GetFirstCardAmongValidOptions relies on it.
        handOverlay = (HandSelectionOverlay)overlay;
        EntitySelection entitySelection = (EntitySelection)selection.variableSelection;

        // Tell the Hand to enter SELECT state, and highlight the available options
        var validOptions = EntitySelectionOverlay.CompileValidOptions(entitySelection.selectionGroups);
        handOverlay.HandController.RequestSelection(validOptions);

        // Modal Drawer
        var drawerSetupData = new ModalDrawerSetupData("", new BottomButtonSetup(false, "global_close", true),
            GetBoardInspectionAuxSetup(handOverlay), ModalElementContainer.BlockerState.BLOCK,
            headerType: UIDrawer.ModalDrawerHeaderType.DEFAULT);
        // The drawer holds an image option followed by the hand-selection option, which is given
        // the downward drag direction for cards.
        List<ModalDrawerOption.ModalOptionSetupData> drawerOptions = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleImageModalOption.SimpleImageSetupData(),
            new HandSelectionModalOption.HandSelectionOptionSetupData(handOverlay, entitySelection, handOverlay.DragController, handOverlay.HandController,
                dragDir: BaseCardDrag.AllowedDragDirection.DOWN)
        };
        drawerBuilder.SetupModalDrawer(drawerSetupData, drawerOptions);

        // Submit Button
        Button.ButtonClickedEvent submitAction = new Button.ButtonClickedEvent();
        submitAction.AddListener(handOverlay.SubmitClicked);

        // With no custom loc ID, the header text depends on the total of every group's maxAmount.
        // Groups allowing 1 and 2 give 3, so the plural key is used with 3 as its parameter; only
        // a total of exactly 1 picks the singular key.
        if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
        {
            // Message bar header
            int selectionAmount = entitySelection.selectionGroups.Sum((group) => group.maxAmount);
            messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(entitySelection.AllOptionIDs), selectionAmount == 1 ? "match_pick_card_your_hand" : "match_pick_cards_your_hand", new object[] { selectionAmount }, submitAction);
        }
        else
        {
            // A custom loc ID is resolved through the lazily created string provider with the
            // selection's own parameters, and the resulting text is passed in already formatted.
            string messageText = dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams);
            messageBarHeader.SetupColoredMessageBar(GetMessageBarStateForEntitySelection(entitySelection.AllOptionIDs), messageText, submitAction);
        }

        // Confirm button
        handOverlay.SetConfirmButtonInteractability();
    }

    public override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);

        // A card-view transition still running on the unmanaged runner is stopped.
        if (transitioning != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(transitioning);
        }
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        // Called after leaving to Card Inspection Menu
        if (PreviousMenu is CardInspectionMenu || PreviousMenu is BigCardMenu)
        {
            // Coming back from inspection, turnOff true shrinks the initiating card and brings the
            // drawer to full alpha while the slots scale back in; the new handle replaces any
            // earlier one.
            transitioning = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CardViewTransition(turnOff: true));
            SetSlotVisibility(isVisible: true);
        }
        else
        {
            base.OnReturn(PreviousMenu);
        }
    }

    public override string GetFirstCardAmongValidOptions(List<EntityOption> options)
    {
        return handOverlay.Hand.GetFirstCardAmongValidOptions(options);
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        // Called after opening the Card Inspection Menu
        if (NextMenu is CardInspectionMenu || NextMenu is BigCardMenu)
        {
            // Going into inspection runs the reverse: the initiating card grows from zero and the
            // drawer fades to prevMenuAlphaOffTarget while the active slots shrink away.
            transitioning = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CardViewTransition(turnOff: false));
            SetSlotVisibility(isVisible: false);
        }
        else
        {
            base.OnLeave(NextMenu);
        }
    }

    public void SetSlotVisibility(bool isVisible)
    {
        // Stops every slot animation on this component, so a show and a hide never fight over the same
        // transforms; CardViewTransition runs on the unmanaged runner and goes on.
        StopAllCoroutines();
        if (isVisible)
        {
            // Showing restores every slot, active or not, to its initScale, while hiding below
            // only touches slots that are active and enabled.
            for (int i = 0; i < allSlots.Count; i++)
                StartCoroutine(CardPresetAnimations.SlotShowAnim(allSlots[i].MyRect, allSlots[i].initScale));

        }
        else
        {
            for (int i = 0; i < allSlots.Count; i++)
            {
                if (allSlots[i].isActiveAndEnabled)
                    StartCoroutine(CardPresetAnimations.SlotHideAnim(allSlots[i].MyRect));
            }
        }

    }

    /// <summary>
    /// Over durationToBC seconds, turnOff true scales the card from one to zero and fades the
    /// drawer from prevMenuAlphaOffTarget back to 1; false runs it in reverse.
    /// </summary>
    IEnumerator CardViewTransition(bool turnOff)
    {
        float modeTransitionLength = MonoSingleton<MatchManager>.instance.paths.durationToBC;
        float prevUIAlphaOffTarget = MonoSingleton<MatchManager>.instance.paths.prevMenuAlphaOffTarget;
        float startAlpha = turnOff ? prevUIAlphaOffTarget : 1;
        float endAlpha = turnOff ? 1 : prevUIAlphaOffTarget;
        Vector3 startScale = turnOff ? Vector3.one : Vector3.zero;
        Vector3 endScale = turnOff ? Vector3.zero : Vector3.one;

        //Send BigCard off screen and set the rest of the Hand UI to invisible
        for (float frame = 0; frame < modeTransitionLength; frame += Time.smoothDeltaTime)
        {
            // Progress is frame / durationToBC. With a 0.5 s duration and 0.25 s elapsed, the card
            // sits halfway between the two scales and the alpha halfway between the two values;
            // smoothDeltaTime advances the counter, so the last pass stays under 1.
            initiatingCard.transform.localScale = Vector3.Lerp(startScale, endScale, frame / modeTransitionLength);
            ModalDrawerCanvas.alpha = Mathf.Lerp(startAlpha, endAlpha, frame / modeTransitionLength);
            yield return null;
        }
        // The loop exits before the fraction reaches 1, so the end values are written explicitly
        // to land exactly on them.
        initiatingCard.transform.localScale = endScale;
        ModalDrawerCanvas.alpha = endAlpha;

        // Clearing the handle marks the transition finished, so OnClose only stops one that is
        // still running.
        transitioning = null;
    }

    public override void OnTimerExpired()
    {
        // Only a drawer whose first option is a BaseSelectionModalOption has a drag to recall; any
        // other option type is left as it is.
        if (customSelectionBuilder.Drawer.FirstDrawerOption is BaseSelectionModalOption customSelectionOption)
            customSelectionOption.RecallDrag();
    }
}

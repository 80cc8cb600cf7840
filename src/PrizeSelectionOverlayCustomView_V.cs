/*
 * Portrait prize view. Setup fills the header with the owning player's name, remembers the parent
 * menu's prize slots and shows or hides the selection message; inspection also restarts the
 * parent's delayed card intro on this component. Leaving for or returning from card inspection
 * scales the slots and toggles extra canvases. Closing in VIEW state hands slotted prizes back
 * before the base marks the view closed.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class PrizeSelectionOverlayCustomView_V : PrizeSelectionOverlayCustomView
{
    [FormerlySerializedAs("messageBar")]
    [SerializeField] protected CardDisplayOverlayHeader headerBar;

    [SerializeField] private GameObject selectionMessageUI;
    [SerializeField] private LocText selectionMessageText;

    [SerializeField] private AnimatedSetActive[] canvasesToHideOnCardInspection;
    AnimatedSetActive screenVisibility;

    private IEnumerable<CardMover> prizeSlots;

    private void Awake()
    {
        // Cached once here, because board-inspection hide and show both go through it.
        screenVisibility = screen.GetComponent<AnimatedSetActive>();
    }

    protected override void SetupPrizeSelection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, int requiredNumPrizesToSelect, string message)
    {
        //Every max slot is in the same area, it doesn't matter which one we use to get the playerID
        Card3D cardInArea = prizes.Find((prize) => prize);
        string playerName = NetworkMatchController.GetPlayerName(cardInArea.playerID);
        headerBar.SetupHeader(LocalizationManager.Instance.GetString(titleLocID), playerName, cardInArea.playerID);
        prizeSlots = parentMenu.PrizeSlots;
        selectionMessageUI.SetActive(true);
        selectionMessageText.SetTextDirect(message);
    }

    protected override void SetupPrizeInspection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, Card3D firstNonemptyPrize)
    {
        string playerName = NetworkMatchController.GetPlayerName(firstNonemptyPrize.playerID);
        headerBar.SetupHeader(LocalizationManager.Instance.GetString(titleLocID), playerName, firstNonemptyPrize.playerID);
        parentMenu.EvaluateSubmitButton();
        
        // Any earlier delayed motion is stopped before the new intro coroutine is started and
        // handed to the parent menu.
        parentMenu.StopDelayedCardMotion();
        // The intro is started on this component, so a later SetCardsVisibility call, which stops
        // all of its coroutines, also stops the intro.
        parentMenu.SetDelayedCardIntro(StartCoroutine(parentMenu.SetMoversOverTime(prizes)));
        prizeSlots = parentMenu.PrizeSlots;
        selectionMessageUI.SetActive(false);
    }

    protected override void HideMenuForBoardInspection()
    {
        screenVisibility.Hide();
        screen.SetActive(false);
    }

    protected override void ShowMenuFromBoardInspection()
    {
        screenVisibility.Show();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        // Checked before base.OnClose, which sets the state to CLOSED; after that call this test
        // would never pass.
        if (currState == PrizeCardSelectionMenu.PrizeState.VIEW)
        {
            parentMenu.ReturnSlottedPrizes();
        }

        base.OnClose(NextMenu);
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
            SetCardsVisibility(true);
        }
    }

    #region Prize Card Animation Helpers

    public void SetCardsVisibility(bool isVisible)
    {
        // prizeSlots is set only by the setup methods, so one of them must run before this.
        StopAllCoroutines();

        if (isVisible)
        {
            foreach(CardMover slot in prizeSlots)
                StartCoroutine(CardPresetAnimations.SlotShowAnim(slot.transform, slot.initScale));
            
            foreach(AnimatedSetActive canvas in canvasesToHideOnCardInspection)
                canvas.Show();

            
        }
        else
        {
            // Hiding reuses the show animation with a zero target scale rather than calling a
            // separate hide animation.
            foreach(CardMover slot in prizeSlots)
                StartCoroutine(CardPresetAnimations.SlotShowAnim(slot.transform, Vector3.zero));

            foreach(AnimatedSetActive canvas in canvasesToHideOnCardInspection)
                canvas.Hide();
        }
    }

    #endregion
}

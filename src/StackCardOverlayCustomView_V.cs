using System.Collections.Generic;
using RainierClientSDK;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.UI;

// Custom view class for stack card overlay, that blends attacks into toggles
public class StackCardOverlayCustomView_V : StackCardOverlayCustomView {
    [SerializeField] private StackCardOverlayToggleGroup optionToggles;
    [SerializeField] private CyclicStackMover rectPositioner;
    [SerializeField] private CardInStackListEntryUI attachedCardUIPrefab;
    [SerializeField] private Transform attachedCardUIContentParent;
    // Big draggable controls container object
    [SerializeField] private Graphic draggableAreaForCyclicMover;
        
    private List<CardInStackListEntryUI> stackedCardUIEntries = new List<CardInStackListEntryUI>();
    private ICommand cachedNoOpCommand;
    public override void OnOpen(BattleMenu PreviousMenu) {
        
    }

    /// <summary>
    /// Entries are cleaned up but keep their objects, so SetupStackCardUI can reuse them the next
    /// time it opens.
    /// </summary>
    public override void OnClose(BattleMenu NextMenu) {
        foreach (var cardUIEntry in stackedCardUIEntries) {
            cardUIEntry.Cleanup();
        }
    }

    public override void OnLeave(BattleMenu NextMenu) {
        
    }

    public override void OnReturn(BattleMenu PreviousMenu) {
        
    }

    public override void OnStatusPanelClose() {
        draggableAreaForCyclicMover.raycastTarget = true;
    }

    /// <summary>
    /// While the status panel is open the drag area stops taking raycasts, so input reaches the
    /// panel instead of the cyclic mover.
    /// </summary>
    public override void OnStatusPanelOpen() {
        draggableAreaForCyclicMover.raycastTarget = false;
    }

    
    public override void SetupWithParentCard(StackCardOverlay parentOverlay, Card3D parentCard) {
        optionToggles.SetCurrentCard(parentCard);
        parentCard.positioner.SetMover(rectPositioner);
        
        SetupStackCardUI(parentCard);
    }
    
    public override bool HasActionList => false;

    public override ICommand GetActionListRefreshCommand() {
        // Created lazily once and kept, with AutoRecycle off, until OnDestroy recycles it.
        if (cachedNoOpCommand == null) {
            cachedNoOpCommand = Command.Obtain(() => {
                Debug.LogWarning($"Portrait stack overlay custom view has no action list to refresh.");
            });
            cachedNoOpCommand.AutoRecycle = false;
        }
        
        return cachedNoOpCommand;
    }

    private void OnDestroy() {
        cachedNoOpCommand?.Recycle();
    }
    
    
    // ----- Stack Card UI setup functions ------ //
    private void SetupStackCardUI(Card3D card) {
        var index = 0;
        //NOTE: parent card will not always the closest card to Daldedor body. This basically relies the on the unspoken contract
        // that the parent card *will* always be the closest card to the Daldedor body
        //NOTE: Parent card will always be first position in this list
                
        var renderSortedIndexes = card.GetOwnedCards();
        SetupCard(index, card);
        index++;
        foreach (var cardIndex in renderSortedIndexes) {
            SetupCard(index, cardIndex);
            index++;
        }
        // Entries left over from an earlier, larger stack are hidden, not destroyed.
        for (; index < stackedCardUIEntries.Count; index++) {
            stackedCardUIEntries[index].gameObject.SetActive(false);
        }
    }
    private void SetupCard(int setupIndex, Card3D attachedCard) {
        // The pool grows one entry at a time; callers pass indexes in order, so setupIndex never
        // exceeds Count.
        if(stackedCardUIEntries.Count <= setupIndex) {
            stackedCardUIEntries.Add(Object.Instantiate(attachedCardUIPrefab, attachedCardUIContentParent));
        }
        stackedCardUIEntries[setupIndex].gameObject.SetActive(true);
        stackedCardUIEntries[setupIndex].Setup(rectPositioner, attachedCard);
    }
    // ----- End Stack Card UI setup functions ------ //
    
    
    // ----- Status Panel functions ------ //
    public void FocusBuffs() {
        optionToggles.FocusBuffs();
    }

    public void FocusDebuffs() {
        optionToggles.FocusDebuffs();
    }

    public void SetEffectButtonStates(bool state) {
        optionToggles.SetEffectButtonStates(state);
    }
}

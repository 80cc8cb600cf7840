/*
 * Selects cards from a hand controller inside a modal drawer. Setup casts the setup data to
 * HandSelectionOptionSetupData, so any other type throws. It then registers this option as the
 * hand's selection bridge, makes the hand the source owner, and sets up the inherited destination
 * and the hand drop region from the same data. Cleanup undoes this in reverse order: drop region,
 * then bridge, then base.
 */
using LANNOLIX.Commands;
using LANNOLIX.Logging;
using UnityEngine;

public class HandSelectionModalOption : BaseSelectionModalOption {
  private HandSelectionOptionSetupData handSetupData;
  [SerializeField]
  private HandDropRegion handDropRegion;
  [SerializeField]
  private GameObject makeSelectionMessage;

  /// <summary>
  /// Setup calls Setup on whatever destination is stored, so a replacement made after Setup is not
  /// set up by this class.
  /// </summary>
  public void OverrideDestination(CardSelectionDestination newDestination) {
    destination = newDestination;
  }

  public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
    base.Setup(parentDrawer, setupData);
    
    handSetupData = (HandSelectionOptionSetupData) setupData;
    handSetupData.hand.AssignSelectionBridge(this);
    sourceOwner = handSetupData.hand;
    
    destination.Setup(handSetupData.ReportingMenu, handSetupData.DragController, this, handSetupData.Selection, handSetupData.destinationAllowedDragDirection);
    handDropRegion.Setup(handSetupData.hand, handSetupData.Selection);
    handDropRegion.AttachExternalDropCheck(handSetupData.canAcceptDropCheck);
    
    // The hover highlight starts hidden.
    SetHandRegionHoverHighlightVisibility(false);
  }

  public override void Cleanup() {
    handDropRegion.Cleanup();
    // The null-conditional lets Cleanup run when Setup never assigned the data.
    handSetupData?.hand.ClearSelectionBridge();
    base.Cleanup();
  }
  
  /// <summary>
  /// Null before Setup.
  /// </summary>
  public override ISortedSourceCardProvider GetSortedCardProvider() {
    return handSetupData?.hand;
  }
  
  public class HandSelectionOptionSetupData : EntitySelectionOptionSetupData {
    public HandController hand;
    public HandDropRegion.CanAcceptDropCheck canAcceptDropCheck;

    /// <summary>
    /// Drag direction defaults to DOWN and the external drop check to null.
    /// </summary>
    public HandSelectionOptionSetupData(EntitySelectionOverlay overlay, MatchLogic.EntitySelection selection, BaseCardDrag dragger, HandController hand,  HandDropRegion.CanAcceptDropCheck externalDropCheck = null, BaseCardDrag.AllowedDragDirection dragDir = BaseCardDrag.AllowedDragDirection.DOWN) : base(overlay, dragger, selection, dragDir) {
      this.hand = hand;
      canAcceptDropCheck = externalDropCheck;
    }
    
    public override ModalDrawerEntryType EntryType() {
      return ModalDrawerEntryType.HandSelection;
    }
  }

  public override void RefreshSourceValidity() {
    handDropRegion.Refresh();
  }

  public void SetHandRegionHoverHighlightVisibility(bool isVisible) {
    handDropRegion.SetHoverHighlightVisibility(isVisible);
  }
  
  public void SetSelectionMessageVisibility(bool isVisible) {
    makeSelectionMessage.gameObject.SetActive(isVisible);
  }
}

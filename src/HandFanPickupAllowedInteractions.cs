/*
 * Pickup interactions, with dragging limited by the inherited draggability flag and each card's
 * own block.
 */
using UnityEngine;

public class HandFanPickupAllowedInteractions : HandFanExpandedInteractions {

    public HandFanPickupAllowedInteractions(HandController handController, HandLayoutAsset layout, CardDrag cardDragger, ICardInspectionOverlay bigCard, bool allowTapInMotion, float dragSensitivityMultiplier, bool enforceHorizontalDragThreshold) : base(handController, layout, cardDragger, bigCard, allowTapInMotion, dragSensitivityMultiplier, enforceHorizontalDragThreshold) { }

    /// <summary>
    /// A card is draggable only while cards are draggable overall and the card itself does not
    /// block dragging.
    /// </summary>
    protected override bool CanDragCard(Card3D card) {
        return areCardsDraggable && !card.blockDrag;
    }
}

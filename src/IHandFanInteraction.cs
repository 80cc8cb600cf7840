/*
 * Extends the card-interaction and drag-status contracts with notifications for cards added to and
 * removed from the hand, and one switch for whether cards can be dragged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using RainierClientSDK;

public interface IHandFanInteraction : ICardInteraction, IDragStatusProvider
{
    public void OnCardAdded(Card3D card);
    public void OnCardAddedPostMoverAssignment(Card3D card);
    public void OnCardRemoved(Card3D card);
    public void SetCardDraggability(bool areCardsDraggable);
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using DG.Tweening;
using UnityEngine;


[CreateAssetMenu(menuName = "HandLayout/Flat Hand Layout", fileName = "FlatHandLayoutAsset", order = 0)]
public class FlatHandLayoutAsset : HandLayoutAsset
{
    /// <summary>
    /// Both values are in the same units as SlotWidth and maxWidth; horizontalSpacing is the gap
    /// between cards when they all fit.
    /// </summary>
    [SerializeField] private float horizontalSpacing = 100, overlapTiltDegrees = 2;

    [SerializeField, /*Decorator setup: Disable this field if the parent var is true*/
     DrawIf(nameof(pullSettingsFromRect), false, DrawIfAttribute.DisablingType.DontDraw)]
    private float maxWidth = 2000;

    [SerializeField] private bool pullSettingsFromRect;
    [SerializeField] private Vector3 defaultSlotRotationEuler;
    /// <summary>
    /// Card width scaled by slotScale; every spacing and collider calculation below is built on it.
    /// </summary>
    private float SlotWidth => Card3D.cardWidth * slotScale;

    protected override CameraAnchorPoints.AnchorPoint GetAnchorPointForPlayer(PlayerID whichPlayer)
    {
        return whichPlayer switch
        {
            PlayerID.LOCAL => CameraAnchorPoints.AnchorPoint.BOTTOM,
            _ => CameraAnchorPoints.AnchorPoint.TOP
        };
    }

    protected override Vector3 SlotParentInitialPosition(PlayerID whichPlayer) => Vector3.zero;

    protected override Quaternion SlotParentInitialRotation(PlayerID whichPlayer) => Quaternion.identity;

    protected override void UpdateTransformOfAddedSlot(Transform slotTransform)
    {
        // No adjustment needed for slots in the flat hand scenario.
    }

    protected override void ArrangeSlots(IReadOnlyList<HandCardSlot> slots)
    {
        var slotCount = slots.Count;

        // An empty hand returns early, which also keeps the overlap branch from dividing by
        // slotCount - 1 when it is zero.
        if (slotCount == 0)
        {
            return;
        }
        

        var visibleWidth = maxWidth;
        //Expandable values:
        var containerRelativeXOffset = Vector3.zero;
        //Assign values from the data on the rect if that setting is ON
        if (pullSettingsFromRect)
        {
            var widthScale = ParentController.BoundaryRect.transform.lossyScale.x;
            var rect = ParentController.BoundaryRect.rect;
            // The width is scaled by lossyScale so it is in the same world units as the slot
            // width.
            visibleWidth = rect.width * widthScale;
            containerRelativeXOffset = widthScale * (Vector3)ParentController.BoundaryRect.anchoredPosition;
        }

        // For example, 3 slots 200 wide with 100 spacing take 3*200 + 2*100 = 800.
        var maxSpaceTakenByCards = SlotWidth * slotCount + horizontalSpacing * (slotCount - 1);
        var slotRotation = Quaternion.Euler(defaultSlotRotationEuler);

        // The layout fits only when the cards take strictly less width than is visible; exactly
        // equal width goes to the overlap branch.
        if (maxSpaceTakenByCards < visibleWidth) //We have enough space to fit the full count
        {
            //Start by centering the layout, then applying the extra horizontal offset.
            var startingPosition = new Vector3(-maxSpaceTakenByCards / 2 + SlotWidth / 2, 0, 0) + containerRelativeXOffset;
            var deltaOffset = new Vector3(SlotWidth + horizontalSpacing, 0, 0);

            //Go back to front, putting the leftmost cards further back. This allows them to push forward when highlighted
            for (var slotIndex = slotCount - 1; slotIndex >= 0; slotIndex--)
            {
                //Mind the game object rotations, we don't want the layout to align each child's rotation to.
                slots[slotIndex].SetTransform(startingPosition, slotRotation, new Vector3(slotScale, slotScale, slotScale));
                slots[slotIndex].ResetCardColliders();
                startingPosition += deltaOffset; //Increment position by the total slot width, this slot moves forward.
            }
        }
        else //We have too many cards to fit, we need to cull how far off they are.
        {
            //Set distance to a bounded value size
            maxSpaceTakenByCards = visibleWidth;
            var startingPosition = new Vector3(-maxSpaceTakenByCards / 2 + SlotWidth / 2, 0, 0) + containerRelativeXOffset; 
            
            //How much the next card should move X to fit within the visible space.
            var dynamicDeltaOffsetX = (maxSpaceTakenByCards - SlotWidth) / (slotCount - 1);
            var deltaOffset = new Vector3(dynamicDeltaOffsetX, 0, 0); 
            
            //Transform layout
            //Give some tilt such that cards turn inwards
            slotRotation *= Quaternion.Euler(0, overlapTiltDegrees, 0);
            
            //If slots are overlapping, the visible portion of each should be the size they take based on their neighbor
            var normalizedVisibleOffset = GetColliderSizePercentage(deltaOffset.x);
            //The point on the card that should remain fixed at their current position when the collider becomes smaller
            var colliderPivotPoint = GetColliderPivotPercentage();
            
            //Go back to front, putting the leftmost cards further back. This allows them to push forward when highlighted
            var lastSlotIndex = slotCount - 1;
            for (var slotIndex = lastSlotIndex; slotIndex >= 0; slotIndex--)
            {
                //Mind the game object rotations, we don't want the layout to align each child's rotation to.
                slots[slotIndex].SetTransform(startingPosition, slotRotation, new Vector3(slotScale, slotScale, slotScale));
                slots[slotIndex].ModifyCardColliders(normalizedVisibleOffset, colliderPivotPoint);
                startingPosition += deltaOffset; //Increment position by the visible width of the card; the next card overlaps slightly.
            }

            // The frontmost card is not covered by a neighbour, so its collider is restored to
            // full size.
            ResetForegroundSlotCollider(slots, lastSlotIndex);
        }
    }

    private void ResetForegroundSlotCollider(IReadOnlyList<HandCardSlot> slots, int startIndex)
    {
        HandCardSlot foregroundCardSlot = null;

        // The tilt sign decides which end of the row is in front; with zero tilt no collider is
        // reset.
        if (overlapTiltDegrees > 0f)
        {
            foregroundCardSlot = slots[startIndex];
        }
        else if (overlapTiltDegrees < 0f)
        {
            foregroundCardSlot = slots[0];
        }

        foregroundCardSlot?.ResetCardColliders();
    }

    protected override IEnumerator HandleHandScrollResponse()
    {
        yield break;
    }

    private Vector3 GetColliderSizePercentage(float distanceBetweenNeighborSlots)
    {
        // Once the gap between neighbours is at least one card width there is no overlap, so the
        // full collider is kept.
        if (distanceBetweenNeighborSlots >= SlotWidth)
            return Vector3.one;
        
        return new Vector3(distanceBetweenNeighborSlots / SlotWidth, 1, 1);
    }

    /// <summary>
    /// Pins the edge of the collider that stays uncovered for the tilt direction; with zero tilt it
    /// shrinks about the centre.
    /// </summary>
    private Vector3 GetColliderPivotPercentage()
    {
        if (overlapTiltDegrees < 0)
            return new Vector3(1, 0.5f, 0.5f);
        if (overlapTiltDegrees > 0)
            return new Vector3(0, 0.5f, 0.5f);
        return new Vector3(0.5f, 0.5f, 0.5f);
    }
    
    protected override void PlaySlotHoverStartFeedback(HandCardSlot hoveredSlot)
    {
        base.PlaySlotHoverStartFeedback(hoveredSlot);
        hoveredSlot.SetLiftedState(true);
    }

    protected override void PlaySlotHoverEndFeedback(HandCardSlot unHoveredSlot)
    {
        base.PlaySlotHoverEndFeedback(unHoveredSlot);
        unHoveredSlot.SetLiftedState(false);
    }
}

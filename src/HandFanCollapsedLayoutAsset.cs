/*
 * Layout asset that fans the hand's slots out from the camera's bottom-right corner for the LOCAL
 * player and from the top-right corner for anyone else. Slots sit under a parent turned 90 degrees
 * on Z, and scrolling has no effect.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "HandLayout/Create Collapsed Layout", fileName = "HandFanCollapsedLayoutAsset", order = 0)]
public class HandFanCollapsedLayoutAsset : HandLayoutAsset
{
    [SerializeField] private float initialRotation = 25f;
    [SerializeField] private float initialPosition = 3f;
    [SerializeField] private float rotationDelta = 10f;
    [SerializeField] private Vector2 positionDelta = new Vector2(1f, -1f);

    protected override void ArrangeSlots(IReadOnlyList<HandCardSlot> slots)
    {
        var iteration = 0;
        var position = new Vector3(0, initialPosition, 0);
        var rotation = initialRotation;

        foreach (var slot in slots)
        {
            slot.SetTransform(position, Quaternion.Euler(new Vector3(0, 0, 270 - rotation)), new Vector3(slotScale, slotScale, 1f));
            // The pose advances only after the first seven slots, so slot 8 and later stack
            // exactly on slot 7. Note that positionDelta.x is added to y and positionDelta.y to x.
            if (iteration < 7)
            {
                rotation -= rotationDelta;
                position.y += positionDelta.x;
                position.x += positionDelta.y;
                position.z += Card3D.cardDepth;
            }
            ++iteration;
        }
    }
    
    protected override CameraAnchorPoints.AnchorPoint GetAnchorPointForPlayer(PlayerID whichPlayer)
    {
        return whichPlayer switch
        {
            PlayerID.LOCAL => CameraAnchorPoints.AnchorPoint.BOTTOM_RIGHT,
            _              => CameraAnchorPoints.AnchorPoint.TOP_RIGHT
        };
    }

    protected override Vector3 SlotParentInitialPosition(PlayerID whichPlayer) => Vector3.zero;
    
    /// <summary>
    /// Each slot's Z angle of 270 minus the rotation is measured inside this 90-degree parent turn.
    /// </summary>
    protected override Quaternion SlotParentInitialRotation(PlayerID whichPlayer) => Quaternion.Euler(0, 0, 90);

    protected override void UpdateTransformOfAddedSlot(Transform slotTransform)
    {
        slotTransform.localPosition = Vector3.zero;
    }

    protected override IEnumerator HandleHandScrollResponse()
    {
        yield break;
    }
}

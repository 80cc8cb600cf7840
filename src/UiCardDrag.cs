/*
 * Moves a card under the pointer during a UI-space drag. MoverStart queues an open-ended lerp, and
 * UpdateDragTransform moves the lerp's target each update. UpdateDropTargets raycasts the UI under
 * the pointer and keeps the nearest ICardDropTarget as the hover target. MoverEnd finishes the
 * lerp and clears the hover state. SetDropTarget and ReleaseDropTarget keep the hover enter and
 * exit calls paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiCardDrag : BaseCardDrag
{
    private List<RaycastResult> hitUIelements = new List<RaycastResult>();
    [SerializeField]
    private GraphicRaycaster raycaster;

    private List<RaycastResult> hitsWithDropTargets = new List<RaycastResult>();
    private CardAnimLerp lerpAnim;

    protected override void MoverStart(CardPositioner pos)
    {
        draggedCard = pos.GetComponent<Card3D>();

        lerpAnim = new CardAnimLerp();
        lerpAnim.startingLayer = 11;
        lerpAnim.speedFactor = 10;
        // With autoComplete off, the lerp keeps chasing its target until MoverEnd calls Finish.
        lerpAnim.autoComplete = false;
        lerpAnim.transformSpace = Space.World;
        // The target starts at the card's current pose, so the card does not jump before the
        // pointer moves.
        lerpAnim.targetTransform.scale = pos.localScale;
        lerpAnim.targetTransform.position = pos.worldPosition;
        lerpAnim.targetTransform.rotation = pos.worldRotation;

        UpdateDragTransform(InputManager.ClickPosition());

        pos.QueueAnimation(lerpAnim, this);

        // A drag distance of zero or less falls back to the card's current distance from the
        // camera.
        currentDistance = dragDistanceFromCamera <= 0f ? Vector3.Distance(MatchManager.instance.cam.transform.position, pos.transform.position) : dragDistanceFromCamera;

        MatchManager.instance.DisableAllCardHighlightsForLocalPlayer();

        // record initial position offset
        var cardCameraSpacePos = MatchManager.instance.cam.cardCamera.transform.InverseTransformPoint(pos.transform.position);
        var worldPos = GetWorldPos(InputManager.ClickPosition(), cardCameraSpacePos.z);
        worldOffset = pos.transform.position - worldPos;
    }

    protected override void UpdateDragTransform(Vector3 screenSpacePosition)
    {
        // The target is placed currentDistance along the camera's view through the screen point.
        lerpAnim.targetTransform.position = GetWorldPos(screenSpacePosition, currentDistance);
    }

    protected override void UpdateDropTargets(Vector3 screenSpacePosition)
    {
        PointerEventData touchPos = new PointerEventData(EventSystem.current);
        touchPos.position = InputManager.ClickPosition();
        hitUIelements.Clear();
        raycaster.Raycast(touchPos, hitUIelements);
        hitsWithDropTargets.Clear();
        int uiRaycastResultCount = hitUIelements.Count;
        for (int i = 0; i < uiRaycastResultCount; ++i)
        {
            // Only hits whose object carries an ICardDropTarget component are kept.
            if (hitUIelements[i].gameObject.GetComponent<ICardDropTarget>() != null)
            {
                hitsWithDropTargets.Add(hitUIelements[i]);
            }
        }

        // The hits are sorted by their distance from the card camera, so index 0 is the nearest
        // drop target.
        hitsWithDropTargets.Sort((lhs, rhs) => 
        {
            return Vector3.Distance(MatchManager.instance.cam.cardCamera.transform.position, lhs.worldPosition).
               CompareTo(Vector3.Distance(MatchManager.instance.cam.cardCamera.transform.position, rhs.worldPosition));
        });

        if (hitsWithDropTargets.Count > 0)
        {
            ICardDropTarget target = hitsWithDropTargets[0].gameObject.GetComponent<ICardDropTarget>();
            SetDropTarget(target);
        }
        else
        {
            ReleaseDropTarget();
        }
    }
    public override void MoverEnd(CardPositioner pos)
    {
        ReleaseDropTarget();
        draggedCard = null;
        lerpAnim.Finish();
        worldOffset = Vector3.zero;
        currentDistance = dragDistanceFromCamera;

        MatchManager.instance.ReEvaluateCardsForPossibleActions(false);
    }

    private void SetDropTarget(ICardDropTarget newTarget)
    {
        // Returning early for the same target avoids repeating OnHoverEnter on every update.
        if (newTarget == currentDropTarget)
            return;

        if (currentDropTarget != null)
        {
            currentDropTarget.OnHoverExit(draggedCard);
        }

        currentDropTarget = newTarget;
        currentDropTarget.OnHoverEnter(draggedCard);
    }

    private void ReleaseDropTarget()
    {
        if (currentDropTarget != null)
        {
            // The current target gets OnHoverExit before the reference is cleared.
            currentDropTarget.OnHoverExit(draggedCard);
        }
        currentDropTarget = null;
    }

    Vector3 GetWorldPos(Vector2 touchPosScreen, float distance)
    {
        // The distance becomes the z of the screen point, which is the depth from the card camera
        // at which the point is placed.
        return MatchManager.instance.cam.cardCamera.ScreenToWorldPoint(new Vector3(touchPosScreen.x, touchPosScreen.y, distance));
    }
}

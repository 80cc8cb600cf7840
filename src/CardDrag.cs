/*
 * Drives a card while it is dragged: a lerp animation that never finishes on its own chases a
 * target position, rotation and scale recomputed from the pointer. MoverStart stops the card's
 * other animations, sets up the lerp from the match's drag settings, records the offset between
 * pointer and card, and highlights the possible board targets. UpdateDropTargets raycasts under
 * the pointer to choose the hovered drop target, which can enlarge the target scale. MoverEnd
 * undoes the highlights, leaves hover, finishes the lerp and resets the drag state for the next
 * drag.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

public class CardDrag : BaseCardDrag
{
    /// <summary>
    /// The target of this single lerp is changed on every update instead of new animations being
    /// queued.
    /// </summary>
    [SerializeField] private CardAnimLerp lerpAnim = new CardAnimLerp();
    [SerializeField] private Vector3 targetLook = Vector3.down;
    [SerializeField] private float rotationSpeed = 20f;
    [SerializeField] private float dampDelta = 10f;
    [SerializeField] private float condensedCardScaleCoefficient = 1f;

    /// <summary>
    /// While this is false, the next GetWorldRot starts over from targetLook with no tilt.
    /// </summary>
    private bool draggingRotationInitialized = false;
    private Quaternion baseTargetRotQ;
    private float xRotDecay;
    private float yRotDecay;
    private const float degRotMaxDelta = 15f;
    [SerializeField] private float adjustedTargetXAngle;

    private RaycastHit[] foundDropTargets = new RaycastHit[MaxDropTargetResults];
    private List<RaycastHit> hitsWithDropTargets = new List<RaycastHit>();

    protected override void MoverStart(CardPositioner pos)
    {
        // Stopping the queued moves keeps them from competing with the drag lerp.
        pos.StopAllAnimations();

        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.cardFromHandAudio);

        draggedCard = pos.GetComponent<Card3D>();
        lerpAnim.startingLayer = 11;
        // With autoComplete off, the lerp keeps running until MoverEnd calls Finish.
        lerpAnim.autoComplete = false;
        lerpAnim.transformSpace = Space.World;

        // Set the speed of the drag animation to whatever the current setting is.
        lerpAnim.positionSpeedFactor = MonoSingleton<MatchManager>.instance.paths.drag3DSpeedMod;
        lerpAnim.rotationSpeedFactor = MonoSingleton<MatchManager>.instance.paths.drag3DRotationMod;
        lerpAnim.scaleSpeedFactor = MonoSingleton<MatchManager>.instance.paths.drag3DScaleMod;

        // The target is set before the lerp is queued, so the first frame already chases the
        // pointer.
        UpdateDragTransform(InputManager.ClickPosition());
        pos.QueueAnimation(lerpAnim, this);

        // A non-positive dragDistanceFromCamera means the current distance between camera and card
        // is used instead.
        currentDistance = dragDistanceFromCamera <= 0 ? Vector3.Distance(MonoSingleton<MatchManager>.instance.cam.transform.position, pos.transform.position) : dragDistanceFromCamera;
        Vector3 distFromCam = MonoSingleton<MatchManager>.instance.cam.cardCamera.transform.InverseTransformPoint(pos.transform.position);
        // distFromCam.z is the card's depth in card-camera space. Subtracting the pointer's world
        // point at that depth from the card's position keeps the grab offset.
        Vector3 screenPosWorldSpace = GetWorldPos(InputManager.ClickPosition(), distFromCam.z);
        worldOffset = pos.transform.position - screenPosWorldSpace;

        MonoSingleton<MatchManager>.instance.DisableAllCardHighlightsForLocalPlayer();

        // Damage cards, and cards with no placeable positions and no usable actions, only
        // highlight owners that have drop overrides.
        if (!draggedCard.IsDamage && (draggedCard.cardInfo.placeableBoardPos.Count > 0 || draggedCard.cardInfo.activeUsableActions.Count > 0))
        {
            MonoSingleton<MatchManager>.instance.ProcessCardPickupBoardHighlights(draggedCard);
        }
        else
        {
            MonoSingleton<MatchManager>.instance.SetupDroppableHighlightsForOwnersWithDropOverrides();
        }
        MonoSingleton<MatchManager>.instance.ShowDroppableCardBorderHighlightsForValidReceivers(pos.card);
    }

    protected override void UpdateDragTransform(Vector3 screenSpacePosition)
    {
        lerpAnim.targetTransform.rotation = GetWorldRot(screenSpacePosition);
        lerpAnim.targetTransform.position = GetWorldPos(screenSpacePosition, currentDistance);

        // Preferred scale 1 with a drop factor of 1.2 gives 1.2, but only while the hovered target
        // accepts the card.
        Vector3 updatedScale = GetBasePreferredScale();

        if (currentDropTarget != null && currentDropTarget.CanReceiveDrop(draggedCard))
        {
            updatedScale *= currentDropTarget.GetDropScaleFactor();
        }

        lerpAnim.targetTransform.scale = updatedScale;
    }

    protected override void UpdateDropTargets(Vector3 screenSpacePosition)
    {
        // The non-alloc call fills a fixed buffer of MaxDropTargetResults, and hits beyond that
        // size are lost.
        int numHits = Physics.RaycastNonAlloc(MonoSingleton<MatchManager>.instance.cam.cardCamera.ScreenPointToRay(screenSpacePosition),
            foundDropTargets,
            ManagerSingleton<InteractionManager>.instance.MaxRaycastDistance,
            dropTargetLayer);

        hitsWithDropTargets.Clear();

        // Only hits whose collider carries an ICardDropTarget are kept.
        for (int i = 0; i < numHits; ++i)
            if (foundDropTargets[i].collider.GetComponent<ICardDropTarget>() != null)
                hitsWithDropTargets.Add(foundDropTargets[i]);
        
        // Hits are sorted nearest first by distance from the camera to the hit point.
        hitsWithDropTargets.Sort((RaycastHit lhs, RaycastHit rhs)
            => Vector3.Distance(MonoSingleton<MatchManager>.instance.cam.cardCamera.transform.position, lhs.point)
                .CompareTo(Vector3.Distance(MonoSingleton<MatchManager>.instance.cam.cardCamera.transform.position, rhs.point)));

        if (hitsWithDropTargets.Count > 0)
        {
            var validDropTarget = GetTopValidDropTarget(hitsWithDropTargets);
            // The nearest accepting target is preferred; if none accepts, the nearest target is
            // still hovered even though it rejects the card.
            var target = validDropTarget == null ? hitsWithDropTargets[0].collider.GetComponent<ICardDropTarget>() : validDropTarget;
            SetDropTarget(target);
        }
        else
        {
            DropTargetHoverExit();
        }
    }

    private ICardDropTarget GetTopValidDropTarget(List<RaycastHit> hitsWithDropTargets)
    {
        for (int i = 0; i < hitsWithDropTargets.Count; i++)
        {
            var target = hitsWithDropTargets[i].collider.GetComponent<ICardDropTarget>();
            if (target.CanReceiveDrop(draggedCard))
            {
                return target;
            }
        }

        return null;
    }

    public override void MoverEnd(CardPositioner pos)
    {
        //Play drop audio only when proper drop target is assigned
        if (CurrentDropTarget != null && CurrentDropTarget.CanReceiveDrop(pos.card))
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);
        }

        // Energy and tool cards clear the local active and bench highlights directly. Other
        // non-damage cards undo the pickup highlights with false, using the same condition as in
        // MoverStart, and switch off the pending-card drop region. Damage cards restore highlights
        // for the cards awaiting selection.
        if (!draggedCard.IsDamage)
        {
            if (draggedCard.isEnergy || draggedCard.isTool)
            {
                MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).active.SetHighlightForOwnedCards(HighlightView.HighlightState.OFF);
                MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).bench.SetHighlightForOwnedCards(HighlightView.HighlightState.OFF);
            }
            else
            {
                if (draggedCard.cardInfo.placeableBoardPos.Count > 0 || draggedCard.cardInfo.activeUsableActions.Count > 0)
                {
                    MonoSingleton<MatchManager>.instance.ProcessCardPickupBoardHighlights(draggedCard, false);
                }
                else
                {
                    MonoSingleton<MatchManager>.instance.SetupDroppableHighlightsForOwnersWithDropOverrides(false);
                }

                var dropRegionHighlight = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).pendingCard.GetDropRegionHighlight();
                if (dropRegionHighlight != null)
                {
                    if(dropRegionHighlight.CurrentHighlight != HighlightView.HighlightState.OFF)
                        dropRegionHighlight.SetHighlight(HighlightView.HighlightState.OFF);
                }
            }
        }
        else
        {
            MonoSingleton<MatchManager>.instance.EnableHighlightsForCardsWaitingForSelection();
        }

        MonoSingleton<MatchManager>.instance.DisableAllCardHighlightsForOpponent();
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions(false);
        DropTargetHoverExit();
        draggedCard = null;
        lerpAnim.Finish();
        worldOffset = Vector3.zero;
        // These resets let the next drag's MoverStart and GetWorldRot recompute distance, offset
        // and rotation from scratch.
        currentDistance = dragDistanceFromCamera;
        draggingRotationInitialized = false;
    }

    private void SetDropTarget(ICardDropTarget newTarget)
    {
        // Hovering the same target again does nothing, so enter and exit fire only once per
        // change.
        if (ReferenceEquals(newTarget, currentDropTarget))
        {
            return;
        }

        if (currentDropTarget != null)
        {
            currentDropTarget.OnHoverExit(draggedCard);
        }

        currentDropTarget = newTarget;
        currentDropTarget.OnHoverEnter(draggedCard);
    }

    private void DropTargetHoverExit()
    {
        if (currentDropTarget != null)
        {
            currentDropTarget.OnHoverExit(draggedCard);
        }

        currentDropTarget = null;
        // Leaving a target removes its scale multiplier from the lerp's target.
        lerpAnim.targetTransform.scale = GetBasePreferredScale();
    }

    private Vector3 GetBasePreferredScale()
    {
        Vector3 prefferedCardScale = draggedCard.owner.PreferredCardScale(draggedCard);

        if (draggedCard.view.cardViewMode == CardViewMode.SMALL)
        {
            // For example, a coefficient of 0.8 shrinks the card to 80% of its preferred scale
            // while it is in the small view.
            prefferedCardScale *= condensedCardScaleCoefficient;
        }

        return prefferedCardScale;
    }

    private Vector3 GetWorldPos(Vector2 touchPosScreen, float distance)
    {
        // The z value is the distance in front of the card camera at which the screen point is
        // placed.
        return MonoSingleton<MatchManager>.instance.cam.cardCamera.ScreenToWorldPoint(new Vector3(touchPosScreen.x, touchPosScreen.y, distance));
    }

    public Quaternion GetWorldRot(Vector3 newScreenSpacePosition)
    {
        if (!draggingRotationInitialized)
        {
            draggingRotationInitialized = true;
            // The base orientation looks along targetLook, which points down by default, and the
            // tilt offsets are applied on top of it.
            baseTargetRotQ = Quaternion.LookRotation(targetLook);
            xRotDecay = yRotDecay = 0;
        }

        // Pitch grows with vertical pointer motion, and yaw and roll share the opposite of
        // horizontal motion.
        Quaternion offsetRotQ = Quaternion.Euler(adjustedTargetXAngle + xRotDecay,
                                                 0f - yRotDecay,
                                                 0f - yRotDecay);
        Quaternion targetRotQ = baseTargetRotQ * offsetRotQ;
        // The tilt used here comes from the previous call's values, so the current pointer
        // movement only shows up on the next frame. With rotationSpeed 20 at 60 fps, t is about
        // 0.33, so the card covers about a third of the remaining angle each frame.
        Quaternion result = Quaternion.Slerp(draggedCard.transform.rotation, targetRotQ, Time.deltaTime * rotationSpeed);

        // With dampDelta 10, the tilt relaxes by about 0.17 degrees per frame at 60 fps.
        xRotDecay = Mathf.MoveTowards(xRotDecay, 0f, Time.deltaTime * dampDelta);
        yRotDecay = Mathf.MoveTowards(yRotDecay, 0f, Time.deltaTime * dampDelta);

        // Pixel deltas are added directly as degrees of tilt.
        float deltaX = (newScreenSpacePosition.x - _oldScreenSpacePosition.x);
        float deltaY = (newScreenSpacePosition.y - _oldScreenSpacePosition.y);

        if (deltaY < 0)
        {
            deltaX *= 0.5f;     //Lower angle change when going down
        }

        yRotDecay += deltaX;
        xRotDecay += deltaY;

        // Pitch is limited to between -7.5 and 30 degrees and yaw and roll to 15 degrees either
        // way, so a sudden 50-pixel upward move stops at 30.
        xRotDecay = Mathf.Clamp(xRotDecay, -7.5f, 30f);
        yRotDecay = Mathf.Clamp(yRotDecay, -10f * 1.5f, 10f * 1.5f);

        _oldScreenSpacePosition = newScreenSpacePosition;

        return result;
    }
}

using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Base class for all hand layout assets. The main responsibility of
/// a <see cref="HandLayoutAsset"/> is to direct a <see cref="HandLayoutController"/>
/// to position, resize and animate its hand slots in accordance to the
/// functionality defined by a concrete subclass asset. These include hand scrolling,
/// card hover feedback, etc.
/// </summary>
public abstract class HandLayoutAsset : ScriptableObject
{
    /// <summary>
    /// These runtime fields are NonSerialized, so values from one play session are not written into
    /// the asset.
    /// </summary>
    [field: System.NonSerialized] public bool IsActive { get; private set; }
    [field: System.NonSerialized] protected UnityEngine.Vector3 CachedLayoutParentPosition { get; private set; }
    [field: System.NonSerialized]
	public HandLayoutController ParentController { get; private set; }
    [field: System.NonSerialized] protected Transform LayoutParent { get; private set; }
    [field: System.NonSerialized] protected IReadOnlyList<HandCardSlot> HandSlots { get; private set; }
    [field: System.NonSerialized]
	public bool HoldDown { get; set; }
    [field: System.NonSerialized] protected bool IsDragging { get; private set; }
    [field: System.NonSerialized] public float DragVelocity { get; set; }

    protected int SlotCount => HandSlots?.Count ?? 0;

    [SerializeField] protected float slotScale = 1.0f;
    [SerializeField] private float distanceFromCamera = 45.0f;
    [SerializeField] private float lowerDistanceInWorld;
    [SerializeField] private Vector2 normalizedOffset = new(-0.05f, 0.05f);
    [System.NonSerialized] private TweenerCore<Vector3, Vector3, VectorOptions> moveTween;
    private HandCardSlot hoveredSlot;
    private MonoBehaviour currentDragRoutineRunner;
    private Coroutine dragResponseRoutine;
	
    protected abstract CameraAnchorPoints.AnchorPoint GetAnchorPointForPlayer(PlayerID whichPlayer);

    protected abstract Vector3 SlotParentInitialPosition(PlayerID whichPlayer);
    protected abstract Quaternion SlotParentInitialRotation(PlayerID whichPlayer);
    protected abstract void UpdateTransformOfAddedSlot(Transform slotTransform);

    /// <summary>
    /// Main function that handles positioning and orienting all the hand card slots relative
    /// to the defined layout parent, which acts as the root transform of the hand, following the camera
    /// everywhere it goes.
    /// </summary>
    /// <param name="slots">The list of known card slots</param>
    protected abstract void ArrangeSlots(IReadOnlyList<HandCardSlot> slots);

    protected abstract IEnumerator HandleHandScrollResponse();

    public void AssignDependencies(HandLayoutController layoutController, Transform slotParent)
    {
	    ParentController = layoutController;
	    LayoutParent = slotParent;
    }

    public void ApplyLayout(IReadOnlyList<HandCardSlot> slots)
    {
	    // The parent must be placed before ArrangeSlots, since slots are laid out relative to it.
	    IsActive = true;
	    HandSlots = slots;
	    SetInitialLayoutParentTransformSettings(AssociatedPlayer);
	    ArrangeSlots(HandSlots);
    }

    public void RefreshLayout()
    {
	    ArrangeSlots(HandSlots);
    }

    public void EndLayout()
    {
	    // The move tween is stopped first, so it cannot keep moving the parent after the layout
	    // has ended.
	    KillMoveTween();
		CleanupLayout();
		IsActive = false;
		HandSlots = null;
		HoldDown = false;
		IsDragging = false;
		DragVelocity = 0;
		// This stops any scroll coroutine still running on the runner supplied by the last drag.
		StopScrollResponseRoutine();
    }

    public virtual void SetFilter(HandFanController.FilterType filterType)
    {
	    
    }

    public virtual void ScrollTo(HandCardSlot slot)
    {
	    
    }

    public void InitializeSlots(IReadOnlyList<HandCardSlot> slots)
    {
	    // Slots are unparented before the parents are moved, so they keep their world pose. They
	    // are then re-attached with their own tweens stopped.
	    foreach (var slot in slots)
	    {
		    slot.transform.SetParent(parent: null);
	    }

	    HoldDown = false;

	    var whichPlayer = AssociatedPlayer;
	    SetInitialLayoutParentTransformSettings(whichPlayer);
	    SetInitialSlotParentTransformSettings(whichPlayer);

	    foreach (HandCardSlot slot in slots)
	    {
		    DOTween.Kill(slot.transform);
		    slot.transform.SetParent(ParentController.slotParent);
	    }
    }

    public void InitializeAddedSlot(HandCardSlot slot)
    {
	    HoldDown = false;
	    slot.transform.SetParent(ParentController.slotParent);
	    UpdateTransformOfAddedSlot(slot.transform);
    }

    public void StartCardHoverFeedback(Card3D hoveredCard)
    {
		//Find the card slot associated with the given card.
		var hoveredCardSlot = HandSlots.FirstOrDefault(slot => slot.DoesSlotContainCard(hoveredCard));
    	
		// A card that is not in any slot leaves the current hover state unchanged.
		if (hoveredCardSlot == null) return;
	    
		//Always end the hover of the current slot if we hover over another slot (even if they might
	    //be the neighbors of each other)
	    if (hoveredSlot && hoveredSlot != hoveredCardSlot)
	    {
		    PlaySlotHoverEndFeedback(hoveredSlot);
		    hoveredSlot = null;
	    }
	    
	    //Don't repeat the hover feedback for the same slot
	    if (hoveredSlot == hoveredCardSlot)
	    {
		    return;
	    }
	    
	    // Feedback starts only when the slot is the card's current mover, so a card still
	    // animating into the slot does not lift it.
	    if (hoveredCardSlot && hoveredCard.positioner.CurrentMover == hoveredCardSlot)
	    {
		    hoveredSlot = hoveredCardSlot;
		    PlaySlotHoverStartFeedback(hoveredSlot);
	    }
    }

    public void EndCardHoverFeedback(Card3D unHoveredCard)
    {
	    var unHoveredCardSlot = HandSlots.FirstOrDefault(slot => slot.DoesSlotContainCard(unHoveredCard));
	    if (unHoveredCardSlot == null) return;
	    if (unHoveredCardSlot != hoveredSlot) return;
	    
	    PlaySlotHoverEndFeedback(unHoveredCardSlot);
	    hoveredSlot = null;
    }
    
    private void SetInitialLayoutParentTransformSettings(PlayerID whichPlayer)
    {
	    // This position is also cached as the raised position, so RaiseHand and LowerHand offset
	    // from this anchor and not from the parent's current position.
	    LayoutParent.position = CachedLayoutParentPosition =
		    MonoSingleton<MatchManager>.instance.cam.anchorPoints.GetPoint
			    (GetAnchorPointForPlayer(whichPlayer), distanceFromCamera, normalizedOffset);

	    LayoutParent.rotation = MonoSingleton<MatchManager>.instance.cam.mainCamera.transform.rotation;
    }

    private void SetInitialSlotParentTransformSettings(PlayerID whichPlayer)
    {
	    var slotParent = ParentController.slotParent.transform;
	    slotParent.localPosition = SlotParentInitialPosition(whichPlayer);
		slotParent.localRotation = SlotParentInitialRotation(whichPlayer);
    }
    
    private PlayerID AssociatedPlayer => ParentController.handController.playerID;
    
    protected virtual Vector3 LoweredHandOffset => new Vector3(0, 0, -lowerDistanceInWorld);
    
    protected virtual Vector3 RaisedHandPosition => CachedLayoutParentPosition;

    protected virtual void CleanupLayout()
    {
	    
    }

    protected virtual void PlaySlotHoverStartFeedback(HandCardSlot hoveredSlot){}

    protected virtual void PlaySlotHoverEndFeedback(HandCardSlot unHoveredSlot){}
    
    public void OnDragStart(MonoBehaviour dragRoutineRunner)
    {
	    IsDragging = true;
	    StartHandScrollUpdateRoutine(dragRoutineRunner);
    }
    
    protected void StartHandScrollUpdateRoutine(MonoBehaviour dragRoutineRunner)
    {
	    // Any earlier scroll routine is stopped so only one runs at a time. This also clears
	    // IsDragging, so its value is kept and restored around the stop.
	    var wasDragging = IsDragging;
	    StopScrollResponseRoutine();
	    IsDragging = wasDragging;
	    currentDragRoutineRunner = dragRoutineRunner;
	    dragResponseRoutine = dragRoutineRunner.StartCoroutine(UpdateHandScrollPosition());
    }

    private IEnumerator UpdateHandScrollPosition()
    {
	    yield return HandleHandScrollResponse();
	    dragResponseRoutine = null;
    }

    private void StopScrollResponseRoutine()
    {
	    IsDragging = false;
	    if (currentDragRoutineRunner && dragResponseRoutine != null)
	    {
		    currentDragRoutineRunner.StopCoroutine(dragResponseRoutine);
	    }
	    currentDragRoutineRunner = null;
	    dragResponseRoutine = null;
    }

    public void OnDragStop()
    {
	    IsDragging = false;
    }

    public void LowerHand(float? lowerDistanceOverride = default)
    {
	    // The override is a distance. It becomes a negative z offset in the same way as
	    // lowerDistanceInWorld.
	    var effectiveLowerDistance = !lowerDistanceOverride.HasValue
	        ? LoweredHandOffset
	        : new Vector3(0, 0, -lowerDistanceOverride.Value);

	    var endPos = RaisedHandPosition + effectiveLowerDistance;
		KillMoveTween();
		moveTween = LayoutParent.DOMove(endPos, 0.3f);
    }

    public void RaiseHand()
    {
	    // While HoldDown is set, the hand stays lowered.
	    if (HoldDown) return;
	    KillMoveTween();
	    moveTween = LayoutParent.DOMove(RaisedHandPosition, 0.3f);
    }

    private void KillMoveTween()
    {
	    moveTween?.Kill();
	    moveTween = null;
    }
}

/*
 * Defines the shared base for controllers that lay out cards attached to a parent card, plus a
 * per-card record (Card3DAttachmentObject) holding that card's timing, scale, curve height and
 * optional pooled text. Card3DAttachmentController keeps a running item count, and AddItem and
 * RemoveItem both feed into EvaluateList. EvaluateList flips between Normal and Condensed state
 * around _maxNormalCount, and a change in state triggers RefreshAttachments. ApplyAnimation queues
 * a fixed sequence on the attached card's positioner: it rotates the card, detaches it, switches
 * it to icon view, reparents it, then moves it to a slot. Subclasses supply slot positions, counts
 * and refresh logic; the base versions return zero or do nothing.
 */
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using LANNOLIX.Audio;
using LANNOLIX.Audio.API;
using LANNOLIX.Matches;
using LANNOLIX.Sdk;
using LANNOLIX.Utils.Singleton;
using RainierCompendium;
using UnityEngine;

/// <summary>
/// Per-card attachment record: the card being placed, its slot index, the animation values used
/// when it moves, and any pooled text shown with it.
/// </summary>
public class Card3DAttachmentObject
{
    public Card3D _localCard;
    public int _localIndex;

    /// <summary>
    /// Default duration for ApplyAnimation; a non-negative durationOverride replaces it.
    /// </summary>
    public float _timeToAnimateToPosition;
    /// <summary>
    /// Starting mesh scale for the expand animation in Card3DAttachments.IE_AnimateAttachment;
    /// _curveHeight below is the peak of that animation's sine arc.
    /// </summary>
    public float _scaleAmount;
    public float _curveHeight;

    /// <summary>
    /// Pooled text instance tied to this card, or null when none is spawned.
    /// </summary>
    public Transform _spawnedText;

    public Card3DAttachmentObject(Card3D card, float duration)
    {
        _localCard = card;
        _timeToAnimateToPosition = duration;
    }

    public void Cleanup()
    {
        _localCard = null;
    }

    /// <summary>
    /// Safe to call repeatedly: once the text is despawned the field is nulled, so later calls do
    /// nothing.
    /// </summary>
    public void TryDespawningPooledText()
    {
        // Delete pooled text object if needed.
        if (_spawnedText)
        {
            TMPro.TextMeshPro textMesh = _spawnedText.GetComponentInChildren<TMPro.TextMeshPro>();
            if (textMesh)
            {
                // The text is blanked before the instance goes back to the pool, so whoever spawns
                // it next does not start with this card's text.
                textMesh.text = "";
            }

            PoolManager.Pools["TextObjects"].Despawn(_spawnedText, ManagerSingleton<ResourceManager>.instance._TextObjectPool.transform);
            _spawnedText = null;
        }
    }
}

/// <summary>
/// Abstract mover that places attached cards on the parent card and switches between Normal and
/// Condensed layouts based on how many items are attached.
/// </summary>
public abstract class Card3DAttachmentController : CardMover
{
	/// <summary>
	/// Uniform world scale the pip is clamped to, applied only when the view transition is
	/// immediate.
	/// </summary>
	[SerializeField] private float initialPipScale = 0.6f;

	public override bool IsRootMoverForRealOwner
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Layout state that EvaluateList switches between Normal and Condensed.
    /// </summary>
    protected AttachmentCurrentState _currentAttachmentState;

    protected bool _itemAttachmentImageLoading;
    /// <summary>
    /// Count threshold: more than this many attachments means Condensed, this many or fewer means
    /// Normal.
    /// </summary>
    protected int _maxNormalCount;

    protected Card3D _currentParentCard;

    protected Quaternion _initialItemSpawnPointRotation;

    protected float _directionScaler = 1f;

    /// <summary>
    /// Running count changed by AddItem and RemoveItem and set to zero in Awake; it is kept
    /// separately from GetAttachmentCount.
    /// </summary>
    protected int _totalListCount;
    protected bool _needsRefresh;
    protected bool _initiateSnapTransition;
    protected bool _isExtraIconEnabled;
    protected int _currentItemOffset;
    /// <summary>
    /// When the extra icon is enabled, this object is sent to its disabling-offset position instead
    /// of its normal slot.
    /// </summary>
    protected Card3DAttachmentObject _currentMovingObject;
    /// <summary>
    /// Transforms collected for a batch deactivation in DisableItemsInDisableList.
    /// </summary>
    protected List<Transform> _pendingDisableList = new List<Transform>();
    protected List<int> _pendingTextEnableReferenceList = new List<int>();
    protected List<int> _pendingTextDisableReferenceList = new List<int>();

    public virtual void Awake()
    {
        // Matches the Y-180 rotation that ApplyAnimation sets as the final target rotation.
        _initialItemSpawnPointRotation = Quaternion.Euler(0f, 180f, 0f);
        // The parent card sits on the same GameObject; its layer is copied onto every attached
        // card.
        _currentParentCard = gameObject.GetComponent<Card3D>();
        _totalListCount = 0;
    }

    public virtual void Initialize()
    {
    }

    /// <summary>
    /// Queues the full placement sequence on the attached card's positioner, and each step runs in
    /// the order it is queued. A durationOverride of -1 (or any negative value) keeps the object's
    /// own duration, while 0 makes the move instant.
    /// </summary>
    public virtual void ApplyAnimation(Card3DAttachmentObject cObject, Transform parent, Ease easing, bool isViewTransitionImmediate = false, float durationOverride = -1)
    {
        CardAnimTimed animTimed = new CardAnimTimed();
        animTimed.durationInSeconds = durationOverride >= 0 ? durationOverride : cObject._timeToAnimateToPosition;

        if (_isExtraIconEnabled)
        {
            if (cObject == _currentMovingObject)
            {
                // The moving object goes to its disabling position, and once its column offset
                // passes 4 it is handed to SingleItemDisable with the current item offset.
                animTimed.targetTransform.position = GetPositionFromDisablingOffset(cObject);

                if (GetColumnOffset(cObject) > 4)
                {
                    SingleItemDisable(cObject, _currentItemOffset);
                }
            } else {
                animTimed.targetTransform.position = GetPositionFromOffset(cObject);
            }
        }
        else
        {
            animTimed.targetTransform.position = GetPositionFromOffset(cObject);
        }

        // Starts on the parent's layer, so the card renders with the parent while it travels.
        animTimed.startingLayer = _currentParentCard.gameObject.layer;
        animTimed.space = Space.Self;
        animTimed.easeType = easing;
        animTimed.targetTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
        animTimed.targetTransform.scale = Vector3.one;
        // On completion the layer is applied again to all children, because the reparent may bring
        // in children on other layers.
        animTimed.OnComplete = OnAttachmentAnimationComplete;

        // Zero-duration world rotation of 100 degrees about X, applied before the card is detached
        // and reparented.
        CardAnimTimed rotationAnimationInitial = new CardAnimTimed();
        rotationAnimationInitial.durationInSeconds = 0f;
        rotationAnimationInitial.animatePos = false;
        rotationAnimationInitial.animateRot = true;
        rotationAnimationInitial.animateScale = false;
        rotationAnimationInitial.space = Space.World;
        rotationAnimationInitial.targetTransform.rotation = Quaternion.Euler(100f, 0f, 0f);

        // Clamp Pip Scale
        CardAnimTimed scaleCompensator = new CardAnimTimed();
        scaleCompensator.durationInSeconds = 0f;
        scaleCompensator.space = Space.World;
        scaleCompensator.animateRot = false;
        scaleCompensator.animatePos = false;
        scaleCompensator.targetTransform.scale = new Vector3(initialPipScale, initialPipScale, initialPipScale);

        // Queue order: rotate, detach to root, switch to icon view, reparent under parent,
        // optional scale clamp, move to slot, then optionally wait for the view transition.
        cObject._localCard.positioner.QueueAnimation(rotationAnimationInitial, this);
        cObject._localCard.positioner.QueueAnimation(new CardReparentAnimation(null, true), this);
        cObject._localCard.positioner.QueueAnimation(new CardAnimViewTransition(CardViewMode.ICON, false, isViewTransitionImmediate), this);
        cObject._localCard.positioner.QueueAnimation(new CardReparentAnimation(parent, true), this);

        if (isViewTransitionImmediate)
        {
            // The scale clamp runs only for an immediate view change, before the timed move that
            // sets local scale to one.
            cObject._localCard.positioner.QueueAnimation(scaleCompensator, this);
        }

        cObject._localCard.positioner.QueueAnimation(animTimed, this);

        if (!isViewTransitionImmediate)
        {
            // For animated view changes, the wait is queued after the move, so the move runs
            // before the wait is reached.
            cObject._localCard.positioner.QueueAnimation(new AwaitViewTransition(), this);
        }
    }

    /// <summary>
    /// Puts every object under the positioner onto the parent card's layer.
    /// </summary>
    public virtual void OnAttachmentAnimationComplete(CardTransformAnimation cardTransformAnimation, CardPositioner positioner)
    {
        positioner.gameObject.SetLayerOnAll(_currentParentCard.gameObject.layer);
    }

    public virtual void RefreshAttachments(Card3DAttachmentObject attachmentObject = null, bool forceRefresh = false, bool instant = false)
    {
    }

    public virtual void ConditionalRefreshAttachments(int index)
    {
    }

    public virtual int GetAttachmentCount()
    {
        return 0;
    }

    /// <summary>
    /// Returns true only when the state actually changes, and it reads GetAttachmentCount rather
    /// than _totalListCount. With _maxNormalCount 3, a count of 4 moves Normal to Condensed (true)
    /// and a count of 3 moves Condensed to Normal (true); any other case returns false.
    /// </summary>
    public virtual bool EvaluateList()
    {
        bool refreshNeeded = false;

        switch (_currentAttachmentState)
        {
            // It's time to switch to Condensed Mode.
            case AttachmentCurrentState.Normal:
                if (GetAttachmentCount() > _maxNormalCount)
                {
                    _currentAttachmentState = AttachmentCurrentState.Condensed;
                    refreshNeeded = true;
                }
                break;

            // Transition out of Condensed Mode.
            case AttachmentCurrentState.Condensed:
                if (GetAttachmentCount() <= _maxNormalCount)
                {
                    _currentAttachmentState = AttachmentCurrentState.Normal;
                    refreshNeeded = true;
                }
                break;
        }

        return refreshNeeded;
    }

    /// <summary>
    /// A refresh runs when the state changes or while the running count is above the threshold.
    /// With a threshold of 3, adding the fourth and every later item refreshes and passes the new
    /// object along.
    /// </summary>
    public virtual void AddItem(Card3DAttachmentObject attachmentObject)
    {
        _totalListCount++;
        _needsRefresh = false;
        _needsRefresh = EvaluateList();

        if (_needsRefresh || _totalListCount > _maxNormalCount)
        {
            RefreshAttachments(attachmentObject);
        }
    }

    /// <summary>
    /// With bypassRefresh set, both evaluation and refresh are skipped, so the layout state stays
    /// as it was until the next evaluation. Without it, a refresh always runs, whether or not the
    /// state changed.
    /// </summary>
    public virtual void RemoveItem(Card3DAttachmentObject attachmentObject, bool bypassRefresh = false)
    {
        _totalListCount--;

        if (!bypassRefresh)
        {
            EvaluateList();
            RefreshAttachments();
        }
    }

    public virtual void MoveToLocation()
    {
    }

    public virtual void RemoveAllItems()
    {
    }

    public virtual int GetOffset(Card3DAttachmentObject attachmentObject)
    {
        return 0;
    }

    /// <summary>
    /// The base versions of the offset and position queries return zero; subclasses supply the real
    /// layout.
    /// </summary>
    public virtual Vector3 GetPositionFromOffset(Card3DAttachmentObject attachmentObject)
    {
        return Vector3.zero;
    }

    public virtual int GetColumnOffset(Card3DAttachmentObject attachmentObject)
    {
        return 0;
    }

    public virtual Vector3 GetPositionFromDisablingOffset(Card3DAttachmentObject attachmentObject)
    {
        return Vector3.zero;
    }

    public virtual void SetLocalOffsets(Card3DAttachmentObject attachmentObject)
    {
    }

    /// <summary>
    /// Clears only the refresh flag; the count and layout state are kept.
    /// </summary>
    public virtual void Reset()
    {
        _needsRefresh = false;
    }

    /// <summary>
    /// Deactivates every pending transform, then empties the list so each batch is processed once.
    /// </summary>
    protected void DisableItemsInDisableList()
    {
        for (int i = 0; i < _pendingDisableList.Count; i++)
        {
            _pendingDisableList[i].gameObject.SetActive(false);
        }
        _pendingDisableList.Clear();
    }


    public virtual void SingleItemDisable(Card3DAttachmentObject attachObject, int eType)
    {
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
    }
}

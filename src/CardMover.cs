using System;
using System.Collections.Generic;
using LANNOLIX.Collections.Reorderable;
using UnityEngine;

/// <summary>
/// Base for components that take a card from its CardPositioner and queue the animations, view
/// changes, shadow and sfx that land it here. Subclasses hook MoverStart, MoverEnd and
/// QueueInstantAnimToFinalPosition.
/// </summary>
public class CardMover : MonoBehaviour
{
    [SerializeField]
    protected CardViewMode viewMode;
    [SerializeField]
    private bool forceViewModeInFallbackAnim = true;

    [SerializeField]
    private bool queueViewModeChangeBeforeSequence;

    [SerializeField]
    private bool showShadowOnSettle;

    [SerializeField, DrawIf("showShadowOnSettle", true)]
    private Transform shadowAnchor;

    /// <summary>
    /// These delegates will enqueue sfx that are played before the mover's post queue events. These are a good place to queue things like movement sfx, reveal sfx, etc.
    /// </summary>
    [SerializeField, Header("Queued Audio Hooks (Optional)")]
    private List<SfxDelaySettings> prequeueSfx = new List<SfxDelaySettings>();

    private PrequeueSfxFilter prequeueSfxFilter = null;

    /// <summary>
    /// This delegate will enqueue sfx after this mover's movement has been queued. This is a good place to queue things like landing/settle audio.
    /// </summary>
    [SerializeField]
    private AudioControlHook postqueueSFX;
    [SerializeField]
    private AudioControlHook moverEndSFX;

    [Serializable]
    public class SfxDelaySettings
    {
        public AudioControlHook triggeredSfx = null;
        public float defaultDelay_s = 0f;

        public MoverTypeDelays delaysPerMover;
    }

    [Serializable]
    public class MoverTypeDelays : ReorderableDictionary<MoverType, float, MoverTypeDelays.Kvp>
    {
        /// <summary>
        /// Duplicate keys in the delay table are allowed, so a repeated key is bumped to the next
        /// enum value to keep dictionary keys unique.
        /// </summary>
        public override MoverType GetUniqueKey(MoverType duplicateKey)
        {
            //duplicate key on delay usage makes sense, they're just essentially inline multipliers in a way
            return (MoverType)((int)duplicateKey + 1);
        }

        [Serializable]
        public class Kvp : BKvp { }
    }

    /// <summary>
    /// Example Usage:
    /// 
    /// cardMover.ApplySFXReferences(x => x.Where(y => y.triggeredSfx == this.someDrawFadeHook && this.cachedData[1] >= 0)); <- Can be used to filter or modify all or just some of the enqueued sfx(based on data cached from dispose ops or mover stack)
    /// </summary>
    public delegate IEnumerable<SfxDelaySettings> PrequeueSfxFilter(List<SfxDelaySettings> allPrequeueSfx);

    [SerializeField, Header("Anim Sequencing")]
    protected SpecializedCardAnimRegistry previousMoverSequences;

    [SerializeField]
    private MoverType type;
    public void SetMoverType(MoverType moverType)
    {
        type = moverType;
    }
    public MoverType Type { get { return type; } }

    private int numMovedCards = 0;
    public int NumMovedCards { get { return numMovedCards; } }
    protected int numProcessingCards = 0;
    protected int numProcessingCardsFinished = 0;
    
    public CardViewMode ViewMode { get { return viewMode; } }

    protected Vector3 cardScale { get; set; }
    public Vector3 initScale { get; protected set; }

    public virtual bool IsRootMoverForRealOwner { get { return false; }}

    /// <summary>
    /// Order matters: pre-queue sfx are queued first so they play before any movement, then the
    /// mover's own animations, then the completion events that close out this card.
    /// </summary>
    public void BeginMovingCard(CardPositioner positioner)
    {
        numProcessingCards++;
        AddTimeDelayedPreQueueSfx(positioner);

        MoverStart(positioner);

        EnqueueMovementCompleteEvents(positioner);
    }

    protected virtual void MoverStart(CardPositioner positioner)
    {
        numMovedCards++;

        // A registered sequence for the card's previous mover type replaces the default animation.
        // The view mode change is only queued ahead of it when queueViewModeChangeBeforeSequence
        // is set.
        var canFallbackToSequence = previousMoverSequences != null
            && previousMoverSequences.HasSequence(positioner.LastMoverType);

        if (canFallbackToSequence)
        {
            if (queueViewModeChangeBeforeSequence)
            {
                var viewChangeAnim = new CardAnimViewTransition(viewMode, true, true);
                positioner.QueueAnimation(viewChangeAnim, this);
            }

            var sequence = previousMoverSequences.GetSequence(positioner.LastMoverType);
            positioner.QueueSequence(sequence, this);
        }
        else if (forceViewModeInFallbackAnim && viewMode != CardViewMode.NONE)
        {
            var viewChangeAnim = new CardAnimViewTransition(viewMode, true, true);
            positioner.QueueAnimation(viewChangeAnim, this);
        }
    }

    public bool HasSequence(MoverType type)
    {
        return previousMoverSequences != null && previousMoverSequences.HasSequence(type);
    }

    /// <summary>
    /// numMovedCards counts cards currently held. The shadow is removed only when the last card
    /// leaves, so one card leaving does not hide the shadow under the rest.
    /// </summary>
    public virtual void MoverEnd(CardPositioner positioner)
    {
        numMovedCards--;

        if (showShadowOnSettle && activeShadow && numMovedCards == 0)
        {
            EnqueueShadowDisable(positioner);
        }

        EnqueueOptionalSfxTrigger(positioner, GetSFX_MoverEnd(positioner));
    }

    /// <summary>
    /// Stopping first clears pending tweens, so the instant placement is not overridden by
    /// animations still in the queue.
    /// </summary>
    public void ForceMovedCardIntoPosition(CardPositioner pos)
    {
        pos.StopAllAnimations();

        QueueInstantAnimToFinalPosition(pos);
    }

    protected virtual void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        if (showShadowOnSettle)
        {
            EnqueueShadowEnable(pos);
        }
    }

    /// <summary>
    /// Each BeginMovingCard queues one of these. When finished reaches started, both counters reset
    /// to zero, so the next batch counts from scratch.
    /// </summary>
    private void IncrementNumFinishedProcessing(CardPositioner positioner)
    {
        numProcessingCardsFinished++;
        if (numProcessingCardsFinished >= numProcessingCards)
        {
            OnAllCardsFinishedProcessing();
        }
    }

    protected virtual void OnAllCardsFinishedProcessing()
    {
        numProcessingCards = 0;
        numProcessingCardsFinished = 0;
    }

    public virtual void Refresh()
    {
    }

    #region Audio
    protected virtual AudioControlHook GetSFX_AfterMoverQueuedAnims(CardPositioner pos)
    {
        return postqueueSFX;
    }

    protected virtual AudioControlHook GetSFX_MoverEnd(CardPositioner pos)
    {
        return moverEndSFX;
    }

    private void EnqueueOptionalSfxTrigger(CardPositioner pos, AudioControlHook triggeredSfx, float delay = 0f)
    {
        if (!pos || !triggeredSfx)
        {
            return;
        }

        pos.QueueAnimation(new CardQueueSfxTrigger(triggeredSfx, delay), this);
    }
    #endregion

    /// <summary>
    /// The shadow is only queued when none is active, so a batch of cards shares one shadow.
    /// </summary>
    private void EnqueueMovementCompleteEvents(CardPositioner pos)
    {
        if (showShadowOnSettle && !activeShadow)
        {
            EnqueueShadowEnable(pos);
        }

        EnqueueOptionalSfxTrigger(pos, GetSFX_AfterMoverQueuedAnims(pos));
        EnqueueCustomMovementCompleteEvents(pos);
        
        // Needs to come after everything else, 
        var increment = new CardAnimEventTrigger(IncrementNumFinishedProcessing);
        pos.QueueAnimation(increment, this);
    }

    protected virtual void EnqueueCustomMovementCompleteEvents(CardPositioner pos)
    {
    }

    public CardReparentAnimation GetParentingAnim()
    {
        return new CardReparentAnimation(true);
    }

    #region Shadows

    protected virtual Transform GetShadowTransformRoot()
    {
        return shadowAnchor;
    }

    public void SetShadowVisibility(bool isVisible)
    {
        if (isVisible)
        {
            SpawnShadow();
        }
        else
        {
            DespawnShadow();
        }
    }

    /// <summary>
    /// Spawning is skipped when disabled, already shown, without an anchor or prefab, or when the
    /// "FX" pool is not registered. At most one shadow exists per mover.
    /// </summary>
    private void SpawnShadow()
    {
        if (!showShadowOnSettle) return;
        if (activeShadow) return;

        var parent = GetShadowTransformRoot();
        if (parent == null) return;

        var shadow = ManagerSingleton<FXManager>.instance.GetShadowPrefabForViewMode(viewMode);
        if (!shadow) return;

        if (PathologicalGames.PoolManager.Pools.ContainsKey("FX"))
        {
            activeShadow = PathologicalGames.PoolManager.Pools["FX"].Spawn(shadow, Vector3.zero, Quaternion.identity);
            
            if (activeShadow)
            {
                _CoreUtils.ParentAndClear(parent, activeShadow);
            }

            //So that it's not in the wrong layer for mask ops etc
            activeShadow.gameObject.SetLayerOnAll(gameObject.layer);
        }
    }

    /// <summary>
    /// The shadow is returned to the FX pool under the pool's transform, and the reference is
    /// cleared so SpawnShadow can create a new one.
    /// </summary>
    private void DespawnShadow()
    {
        if (!activeShadow) return;
        ManagerSingleton<FXManager>.instance._FXPool.Despawn(activeShadow, ManagerSingleton<FXManager>.instance._FXPool.transform);
        activeShadow = null;
    }

    protected void EnqueueShadowEnable(CardPositioner positioner)
    {
        var enableShadow = new CardAnimEventTrigger((p) => SetShadowVisibility(true), false);
        positioner.QueueAnimation(enableShadow, this);
    }

    protected void EnqueueShadowDisable(CardPositioner positioner)
    {
        var enableShadow = new CardAnimEventTrigger(p => SetShadowVisibility(false));
        positioner.QueueAnimation(enableShadow, this);
    }
    #endregion

    #region Pre-queue SFX Settings Handlers
    private Transform activeShadow;

    /// <summary>
    /// For each entry, a per-mover-type delay overrides the default when the card's previous mover
    /// type has one.
    /// </summary>
    private void AddTimeDelayedPreQueueSfx(CardPositioner positioner)
    {
        var delaySettingCollection = prequeueSfxFilter != null ? prequeueSfxFilter(prequeueSfx) : prequeueSfx;

        foreach (var sfxDelaySet in delaySettingCollection)
        {
            float delayToUse;
            if (!sfxDelaySet.delaysPerMover.TryGetValue(positioner.LastMoverType, out delayToUse))
            {
                delayToUse = sfxDelaySet.defaultDelay_s;
            }

            EnqueueOptionalSfxTrigger(positioner, sfxDelaySet.triggeredSfx, delayToUse);
        }
    }

    /// <summary>
    /// Can be used to override the movement sfx.
    /// </summary>
    /// <param name="prequeue"> these will all be played before the mover starts moving</param>
    /// <param name="postqueue"> this will be played after the mover's movement events have been queued</param>
    /// <param name="moverEnd">This will be played after the mover has been technically set up (on spawn) and on mover termination. This doesn't always represent the end of the move itself.</param>
    public void ApplySFXReferences(List<SfxDelaySettings> prequeue, AudioControlHook postqueue, AudioControlHook moverEnd, PrequeueSfxFilter sfxFilter = null)
    {
        prequeueSfx = prequeue;
        postqueueSFX = postqueue;
        moverEndSFX = moverEnd;
        prequeueSfxFilter = sfxFilter;
    }
    #endregion
}

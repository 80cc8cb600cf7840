/*
 * Animates cards being attached to other cards as one match operation, in either a normal or a
 * combination form chosen by mod.combineCards. RunOperation starts the chosen sequence on
 * coroutineRunner and yields on it. The normal sequence first lets source owners prepare for the
 * removals, then reparents each card in turn and counts animation triggers until all have fired.
 * The combination sequence gives the parent fragment and its sorted children to the shared
 * CardCombinationMover, waits for its callback, and then runs timed FX and reparenting steps. On
 * failure, cleanup stops the running sequence and snaps straight to the same end state without
 * animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.PTCS;
using UnityEngine;
using MatchLogic;

public class AttachCardOperation : MatchOperation
{
    /// <summary>
    /// Stagger in seconds between successive attachments in the normal sequence; the timeout
    /// estimate also counts it once per delta.
    /// </summary>
    const float delayBetweenAttachments = 0.76f;

    MatchLogic.AttachCardsModification mod;

    bool drewNewCards;
    /// <summary>
    /// Only the second constructor sets this; the other leaves it false. When true, no card is
    /// asked to change container, even one coming from a hand.
    /// </summary>
    bool onlyAnimate;

    /// <summary>
    /// awaitingAttachmentMotion is cleared only by AttachmentAnimComplete. Both sequences poll it
    /// each frame, and the timeout report reads it alongside the two counters.
    /// </summary>
    bool awaitingAttachmentMotion;
    int numAttachmentsAwaited;
    int numAttachmentsFinished;

    /// <summary>
    /// Kept so CleanupAfterOperationFailure can stop the sequence that is still running.
    /// </summary>
    Coroutine attachmentSequenceCoroutine = null;

    /// <summary>
    /// Example: three deltas without combining give 7 + 3 × 0.76 = 9.28 s. Combining adds twice the
    /// sum of the particle lifetime and the swap delay from the match's tuning paths.
    /// </summary>
    protected override float TimeoutDuration_s => EstimatedBaseDuration + EstimatedTotalCardTransitTime + (mod.combineCards ? EstimatedAdditionalComboFxTime : 0); // base duration + ~ 0.7 sec per attachment

    private float EstimatedBaseDuration => 7;

    private float EstimatedTotalCardTransitTime => mod.attachCardDeltas.Count * delayBetweenAttachments;

    private float EstimatedAdditionalComboFxTime => 2 * (MonoSingleton<MatchManager>.instance.paths.ComboParticleLifetimeAfterSwap + MonoSingleton<MatchManager>.instance.paths.ComboSwapDelayAfterGridShrink);

    public AttachCardOperation(MatchOperationResult operation, AttachCardsModification mod) : base(operation, mod)
    {
        this.mod = mod;
    }
    public AttachCardOperation(MatchOperationResult operation, AttachCardsModification mod, bool onlyAnimate) : base(operation, mod)
    {
        this.mod = mod;
        this.onlyAnimate = onlyAnimate;
    }

    protected override IEnumerator RunOperation()
    {
        // The sequence runs as its own coroutine so that its handle can be stopped from cleanup.
        // Yielding on the handle makes this operation finish when the sequence does.
        attachmentSequenceCoroutine = coroutineRunner.StartCoroutine(IsCardCombinationAttachment(mod) ? RunCardCombinationSequence(mod) : RunNormalAttachmentSequence(mod));
        yield return attachmentSequenceCoroutine;
    }

    private bool IsCardCombinationAttachment(AttachCardsModification attachMod)
    {
        return attachMod.combineCards;
    }

    private IEnumerator RunNormalAttachmentSequence(AttachCardsModification attachMod)
    {
        awaitingAttachmentMotion = true;

        // Each delta queues exactly one trigger below, so the delta count is the number of
        // TallyCompletedNormalAnim calls needed to clear the wait.
        numAttachmentsAwaited = attachMod.attachCardDeltas.Count;
        numAttachmentsFinished = 0;

        WaitForSeconds delay = new WaitForSeconds(delayBetweenAttachments);

        // Groups the deltas by source position, so each owner receives a single PrepareForRemoval
        // call that covers all the cards leaving it.
        var collatedAttachmentInfo = CollateAttachmentInfoByFromPos(attachMod.attachCardDeltas);
        List<Func<bool>> removalWaiters = new List<Func<bool>>(); // Implementers of IRequiresRemovalPreparation return a Func<bool> that monitors interaction with a set of cards that are about to be removed
        foreach (var kvp in collatedAttachmentInfo)
        {
            // Only owners that implement IRequiresRemovalPreparation are asked, and a null waiter
            // means that owner has nothing to wait for.
            if (MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(kvp.Key) is IRequiresRemovalPreparation requiresRemovalPrep)
            {
                var removalWaiter = requiresRemovalPrep.PrepareForRemoval(kvp.Value);
                if (removalWaiter != null)
                {
                    removalWaiters.Add(removalWaiter);
                }
            }
        }

        // If either the player swipes a card that's about to be removed, or the CPU interacts with one of those cards, the game engine and the logical board will be out of sync.  Wait for all those removals to be expressed.
        while (removalWaiters.Any(awaitingRemoval => awaitingRemoval()))
        {
            // Each waiter is polled once per frame until none of them reports that it is still
            // waiting.
            yield return null;
        }

        foreach (var attachInfo in attachMod.attachCardDeltas)
        {
            // The parent is looked up in local play by the target's parentEntityID, while the
            // attachee is looked up at its recorded source position and index.
            Card3D parent = MonoSingleton<MatchManager>.instance.GetCard(attachInfo.toCardAddress.parentEntityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);
            Card3D attachee = MonoSingleton<MatchManager>.instance.GetCard(attachInfo.fromCardAddress.entityID, attachInfo.fromCardAddress.pos, attachInfo.fromCardAddress.index, true);

            // If the card already belongs to the parent, ownership is left alone. The trigger is
            // still queued, so the completion count still reaches the number awaited.
            if (attachee.owner != parent)
            {
                // A container change is requested only when the card leaves a HandController and
                // onlyAnimate is false.
                bool changeContainer = attachee.owner is HandController;
                attachee.SetOwnership(parent, !onlyAnimate && changeContainer);
            }
            // The positioner invokes this trigger when it reaches it in its animation queue. That
            // call is what counts the card's motion as finished.
            attachee.positioner.QueueAnimation(new CardAnimEventTrigger(TallyCompletedNormalAnim));

            // The WaitForSeconds instance is created once and reused for every stagger.
            yield return delay;
        }

        // Wait for listened-for motions to complete
        while (awaitingAttachmentMotion)
        {
            yield return null; // delay by a frame
        }

        operationCompletedNormally = true;
    }

    /// <summary>
    /// Example: with two deltas, the first call brings the count to 1 and the second to 2, which
    /// meets numAttachmentsAwaited and clears the wait flag.
    /// </summary>
    private void TallyCompletedNormalAnim(CardPositioner pos)
    {
        numAttachmentsFinished++;
        if (numAttachmentsFinished >= numAttachmentsAwaited)
        {
            AttachmentAnimComplete();
        }
    }

    /// <summary>
    /// Builds a map from source board position to (index, entityID) pairs kept in delta order. For
    /// example, two cards from a hand and one from a discard produce two keys, holding two entries
    /// and one entry.
    /// </summary>
    private Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> CollateAttachmentInfoByFromPos(List<MatchLogic.AttachCardsModification.AttachCardDelta> allAttachDeltas)
    {
        Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> removalsByFromPos = new Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>>();

        foreach (var attachInfo in allAttachDeltas)
        {
            var fromInfo = attachInfo.fromCardAddress;

            if (removalsByFromPos.TryGetValue(fromInfo.pos, out var attachesFromPos))
            {
                attachesFromPos.Add(new KeyValuePair<int, string>(fromInfo.index, fromInfo.entityID));
            }
            else
            {
                removalsByFromPos[fromInfo.pos] = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(fromInfo.index, fromInfo.entityID) };
            }
        }

        return removalsByFromPos;
    }
    
    private IEnumerator RunCardCombinationSequence(AttachCardsModification attachMod)
    {
        // The parent of the first delta is taken as the base fragment, so this path needs at least
        // one delta.
        Card3D fragment0 = MonoSingleton<MatchManager>.instance.GetCard(attachMod.attachCardDeltas[0].toCardAddress.parentEntityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);

        List<Card3D> combiningCards = new List<Card3D> {fragment0};
        List<Card3D> childFragments = new List<Card3D>();
        foreach (var attachInfo in attachMod.attachCardDeltas)
        {
            Card3D child = MonoSingleton<MatchManager>.instance.GetCard(attachInfo.fromCardAddress.entityID, attachInfo.fromCardAddress.pos, attachInfo.fromCardAddress.index, true);
            childFragments.Add(child);
        }
        // Children are ordered by cardSourceID with an ordinal compare, giving a fixed order
        // whatever the delta order. The base fragment stays first in combiningCards.
        childFragments.Sort((lhs, rhs) => string.Compare(lhs.cardInfo.cardSourceID, rhs.cardInfo.cardSourceID, StringComparison.Ordinal));
        combiningCards.AddRange(childFragments);

        awaitingAttachmentMotion = true;
        CardCombinationMover cardCombiner = MonoSingleton<MatchManager>.instance.CardCombiner;
        // The mover is told how many cards to expect and calls AttachmentAnimComplete when their
        // combined motion ends.
        cardCombiner.PrepareToCombineCards(combiningCards.Count, AttachmentAnimComplete);
        foreach (Card3D combiner in combiningCards)
        {
            // Handing each card's positioner to the shared combiner is what starts the combined
            // motion.
            combiner.positioner.SetMover(cardCombiner);
        }

        // Wait for listened-for motions to complete
        while (awaitingAttachmentMotion)
        {
            yield return null; // delay by a frame
        }

        // If the base fragment sits in a pile grid, the grid's auto-close is turned off. The grid
        // then stays open when the fragment moves to TempOwner below, and is closed explicitly
        // later.
        var containerGrid = fragment0.owner as CardPileOwner;
        if (containerGrid)
        {
            containerGrid.SetGridDisplayCloseOnLoseOwnership(false);
        }

        var animSettings = MonoSingleton<MatchManager>.instance.paths;
        // The FX lifetime equals the swap delay plus the particle lifetime after the swap, and it
        // is placed at the combiner's effect anchor.
        var spawnedFXTransform = ManagerSingleton<FXManager>.instance.SpawnEvolveFXEvent(animSettings.ComboParticleLifetimeAfterSwap + animSettings.ComboSwapDelayAfterGridShrink, cardCombiner.GetComboEffectAnchor(), CardViewMode.BIG);
        SetupEvoParticles(spawnedFXTransform, animSettings);
        // The sound runs on its own coroutine with a 0.5 s delay and is not awaited.
        coroutineRunner.StartCoroutine(MatchAudioCollection.instance.PlaySFXWithDelay(MatchAudioCollection.instance.VUnion, 0.5f));

        yield return new WaitForSeconds(animSettings.ComboSwapDelayAfterGridShrink);

        // The base card is snapped over the fragments, and one frame passes before the children
        // are reparented beneath it.
        cardCombiner.SnapCardToCoverFragments(fragment0);
        yield return null;

        // Children become owned by the base fragment, with their animations stopped and their
        // views hidden, so only the base card stays visible.
        foreach (var child in childFragments)
        {
            child.SetOwnership(fragment0);
            child.positioner.StopAllAnimations();
            child.view.TransitionToHidden();
        }

        fragment0.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner, false, false, false, false);
        fragment0.SetToComboParentMode(true);

        yield return new WaitForSeconds(animSettings.ComboRevealedDiscardCloseDelay);

        if (containerGrid)
        {
            containerGrid.SetGridDisplayCloseOnLoseOwnership(true);
            containerGrid.CloseDisplayGridOverlay();
        }

        yield return new WaitForSeconds(animSettings.ComboRevealedDelayBeforeFinalMotion);

        operationCompletedNormally = true;
    }

    /// <summary>
    /// Puts the spawned FX on the CardOverlay layer and applies the tuned combo scale and offset
    /// relative to its parent.
    /// </summary>
    private static void SetupEvoParticles(Transform spawnedFXTransform, TunableAnimationParameters animSettings)
    {
        spawnedFXTransform.gameObject.SetLayerRecursively(LayerMask.NameToLayer("CardOverlay"));
        spawnedFXTransform.localScale = animSettings.ComboCoveringFXScale;
        spawnedFXTransform.localPosition = animSettings.ComboCoveringFXOffset;
    }
    
    void AttachmentAnimComplete()
    {
        awaitingAttachmentMotion = false;
    }

    /// <summary>When a timeout occurs this operation will supply additional data to the event describing the failure</summary>
    /// <param name="evt">The event being logged for the timeout that we can append details to</param>
    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt); // Append common stuff from the base classes first

        // Append operation-specific details from the situation at hand
        evt.Add("AttachOpType", mod.combineCards ? "Combine" : "Attach");
        evt.Add("NumAnimsExpected", numAttachmentsAwaited);
        evt.Add("NumAnimsComplete", numAttachmentsFinished);
        evt.Add("AwaitingAnims", awaitingAttachmentMotion.ToString());            
        var builder = new System.Text.StringBuilder();
        foreach (var attachment in mod.attachCardDeltas)
        {
            string fromCardLabel = null;
            // The label is taken from the source's parent entity when it has one and the lookup
            // succeeds. Otherwise it falls back to the source board position name.
            if (!string.IsNullOrEmpty(attachment.fromCardAddress.parentEntityID) && !MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(attachment.fromCardAddress.parentEntityID, out fromCardLabel))
            {
                fromCardLabel = null; // don't use the empty string we get if the call fails since we use null check below
            }

            if (fromCardLabel == null)
            {
                fromCardLabel = attachment.fromCardAddress.pos.ToString();
            }

            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(attachment.toCardAddress.entityID, out var toCardLabel);
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(attachment.toCardAddress.parentEntityID, out var toCardParentLabel);
            builder.AppendLine($"Attach {toCardLabel}({attachment.fromCardAddress.entityID.Substring(0, 4)})@({attachment.fromCardAddress.index}) in ({fromCardLabel}) to {toCardParentLabel}({attachment.toCardAddress.parentEntityID.Substring(0, 4)})");
        }
        evt.Add("AttachDetails", builder.ToString());
    }

    protected override void CleanupAfterOperationFailure()
    {
        // The handle is null if RunOperation never started a sequence.
        if (attachmentSequenceCoroutine != null)
        {
            coroutineRunner.StopCoroutine(attachmentSequenceCoroutine);
        }

        if (mod.combineCards)
        {
            ForceImmediateComboAttachment();
        }
        else
        {
            ForceImmediateBasicAttachment();
        }
    }

    /// <summary>
    /// Reaches the combination sequence's end state at once, with no FX, sound or waits.
    /// </summary>
    private void ForceImmediateComboAttachment()
    {
        Card3D fragment0 = MonoSingleton<MatchManager>.instance.GetCard(mod.attachCardDeltas[0].toCardAddress.parentEntityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);

        var containerGrid = fragment0.owner as CardPileOwner;
        if (containerGrid)
        {
            containerGrid.SetGridDisplayCloseOnLoseOwnership(false);
        }

        MonoSingleton<MatchManager>.instance.CardCombiner.SnapCardToCoverFragments(fragment0);

        // Like the animated path, this takes every delta and looks each child up at its recorded
        // fromCardAddress.
        for (int i = 0; i < mod.attachCardDeltas.Count; ++i)
        {
            // Children are reparented here in delta order, not in the sorted order of the animated
            // path.
            Card3D child = MonoSingleton<MatchManager>.instance.GetCard(mod.attachCardDeltas[i].fromCardAddress.entityID, mod.attachCardDeltas[i].fromCardAddress.pos, mod.attachCardDeltas[i].fromCardAddress.index, true);
            child.SetOwnership(fragment0);
            child.positioner.StopAllAnimations();
            child.view.TransitionToHidden();
        }

        fragment0.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner, false, false, false, false);
        fragment0.SetToComboParentMode(true);

        if (containerGrid)
        {
            containerGrid.SetGridDisplayCloseOnLoseOwnership(true);
            containerGrid.CloseDisplayGridOverlay();
        }
    }

    /// <summary>
    /// Reaches the normal sequence's end state at once, with no removal waits or stagger.
    /// </summary>
    private void ForceImmediateBasicAttachment()
    {
        // The HashSet ensures each parent's attachment controller is refreshed only once, even
        // when several cards attach to the same parent.
        HashSet<Card3DAttachmentController> parentControllers = new HashSet<Card3DAttachmentController>();

        foreach (var attachInfo in mod.attachCardDeltas)
        {
            Card3D parent = MonoSingleton<MatchManager>.instance.GetCard(attachInfo.toCardAddress.parentEntityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);
            Card3D attachee = MonoSingleton<MatchManager>.instance.GetCard(attachInfo.fromCardAddress.entityID, attachInfo.fromCardAddress.pos, attachInfo.fromCardAddress.index, true);

            if (attachee.owner != parent)
            {
                bool changeContainer = attachee.owner is HandController;
                attachee.SetOwnership(parent, !onlyAnimate && changeContainer);
            }

            attachee.positioner.StopAllAnimations();

            // The card's mover is read after ownership is set and animations are stopped. The
            // controllers found this way are collected for the single refresh below.
            if (attachee.positioner.CurrentMover is Card3DAttachmentController controller)
            {
                parentControllers.Add(controller);
            }
        }

        // Now that all cards have snapped to their new parents, refresh the Card3DAttachmentControllers
        foreach (var cardController in parentControllers)
        {
            // Refreshing only after every card has been reparented lets each controller lay out
            // its full set of attachments in one instant pass.
            cardController.RefreshAttachments(instant:true);
        }
    }


}

/*
 * Keeps a player's prize cards in an indexed slot list that may hold null gaps, so each card's
 * slot can match the index used by the match simulation. Gained cards go to a requested index or
 * the first gap, and removal nulls the slot instead of shifting the list. PrepareForRemoval
 * records pending removals in cardsToBeRemoved. RemoveCardFromLocalRegistry clears them through
 * FinalizeRemoval, and ValidateCompletedRemoval reports any that remain. Shuffles hand the
 * non-excluded cards to the shuffle mover, then compact the list with excluded cards first, while
 * presses and releases scale the pile down and back.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using LANNOLIX.EventDispatching.API;
using _Rainier.Scripts.Decorators;
using MatchLogic;
using LANNOLIX.Audio.API;

public class PrizeController : CardSetOwner, IShuffleable, IPrivateCardProvider, IRequiresRemovalPreparation
{
    /// <summary>
    /// The index is the slot position and null entries are empty slots; the whole list, gaps
    /// included, is what the prize display receives.
    /// </summary>
    public List<Card3D> SlottedPrizes { get; private set; } = new List<Card3D>();

    [Header("Press/Unpress Variables")]
    [SerializeField] private float pressScaleYAmt = 0.75f;
    /// <summary>
    /// Captured in Awake so press and unpress always target the original scale rather than a
    /// mid-animation one.
    /// </summary>
    private Vector3 initScale = Vector3.zero;

    [SerializeField]
    [RequiredDecorator("Required to show cards in prize display")]
    public PrizeCardSelectionMenu prizeDisplayMenu;

    [SerializeField]
    [RequiredDecorator("Required to do shuffle animation")]
    private ShuffleMover shuffler;

    /// <summary>
    /// Handle to the running press coroutine so a new press or a release can stop it; PressPileAnim
    /// clears it when it finishes.
    /// </summary>
    private Coroutine pressedAnim;

    /// <summary>
    /// Cards this controller registered on gain; on removal, the slot is cleared only for cards
    /// found here.
    /// </summary>
    private List<Card3D> heldPrizes = new List<Card3D>();
    /// <summary>
    /// Set on the first gain and never reset in this class, so the prize-pile sound plays once per
    /// controller.
    /// </summary>
    private bool prizeCardAudioPlayed = false;

    protected override void Awake()
    {
        base.Awake();
        initScale = transform.localScale;
    }

    public override IEnumerable<Card3D> GetOwnedCards()
    {
        // Null slots are skipped, so the sequence holds only real cards, in slot order.
        foreach (Card3D card in SlottedPrizes)
        {
            if (card) { yield return card; }
        }
    }

    public void QueuePrizeRevealFlipAnim(Card3D card)
    {
        // Face-up cards need no flip. Otherwise the flip is queued on the prize mover and followed
        // by a trigger that marks the card revealed, so the flag changes only after the flip has
        // played. With any other base mover, nothing is queued.
        if (card.visuallyRevealed) { return; }

        if (baseSlotMover is PrizeCardMover prizeMover)
        {
            prizeMover.QueuePrizeFlipAnim(card);
            card.positioner.QueueAnimation(new CardAnimEventTrigger(
                MarkCardAsFaceUp, true),
                prizeMover);
        }
    }

    private static void MarkCardAsFaceUp(CardPositioner positioner)
    {
        positioner.card.SetVisuallyRevealed(true);
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);

        // Resolves issue where the Prize Card slot needed to match the slot index in the Match Simulation.
        if (data.card.previousOwner is CardSelectionSource || data.card.previousOwner is CardSelectionCarouselSource)
        {
            // A card taken from a selection source keeps the order it had there as its slot index,
            // replacing the index the caller supplied.
            data.insertionIndex = data.card.positioner.CardOrder;
        }

        // A negative index means no slot was requested: the card fills the first null gap, or
        // becomes a new last slot when there is none.
        if (data.insertionIndex < 0)
        {
            if (!AssignPrizeToFirstEmptySlot(data.card))
            {
                SlottedPrizes.Add(data.card);
                data.card.positioner.SetCardOrder(SlottedPrizes.Count - 1);
            }
        }
        else
        {
            // Pads with null gaps up to the requested index, then overwrites that slot. With 2
            // slots and index 4, three nulls are added, giving 5 slots with the card in slot 4; a
            // card already in that slot is replaced.
            while (data.insertionIndex >= SlottedPrizes.Count)
            {
                SlottedPrizes.Add(null);
            }
            SlottedPrizes[data.insertionIndex] = data.card;
            data.card.positioner.SetCardOrder(data.insertionIndex);
        }
        data.card.interactions.canInteract = true;

        // Recorded so RemoveCardFromLocalRegistry later recognises this card as a slotted prize.
        heldPrizes.Add(data.card);
    }

    protected override void PlayCardGainedFX(OwnerData data, bool gainedFromDrop)
    {
        base.PlayCardGainedFX(data, gainedFromDrop);

        // Play audio only when gaining the first prize
        if (!prizeCardAudioPlayed)
        {
            if (MatchAudioCollection.instance)
            {
                var instance = MatchAudioCollection.instance;
                // The integer Random.Range excludes its upper bound, so values 50–99 pick the
                // first clip and 0–49 the second, an even split.
                instance.Play(Random.Range(0, 100) > 49 ? instance.cardsToPrizePile1 : instance.cardsToPrizePile2);
            }

            // Set even when no audio collection exists, so a later gain will not play the sound
            // either.
            prizeCardAudioPlayed = true;
        }
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop)
    {
        base.ProcessCardGainedResult(data, gainedFromDrop);
        // Listeners get the count after the base class has processed the gain.
        PrizeCountChanged?.Invoke(cardCount);
    }

    /// <summary>
    /// Scans from slot 0 and fills only the lowest null slot; returns false when there is no gap,
    /// leaving the caller to append.
    /// </summary>
    private bool AssignPrizeToFirstEmptySlot(Card3D card)
    {
        bool emptySlotFound = false;
        for (int i = 0, iMax = SlottedPrizes.Count; i < iMax; ++i)
        {
            if (SlottedPrizes[i] == null)
            {
                emptySlotFound = true;
                SlottedPrizes[i] = card;
                card.positioner.SetCardOrder(i);
                break;
            }
        }
        return emptySlotFound;
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        base.RemoveCardFromLocalRegistry(data);
        //If the card is being dropped, AND it's considered one of my heldPrizes, then remove it from the slots and remove it from my heldPrizes list:
        if (heldPrizes.Contains(data.card))
        {
            // The slot is nulled rather than removed so other prizes keep their indices, and any
            // pending removal entry for the card is then cleared.
            heldPrizes.Remove(data.card);
            RemoveCardFromSlot(data);
            FinalizeRemoval(data.card);
        }
    }

    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard)
    {
        base.ProcessCardRemovalResult(data, droppingCard);
        PrizeCountChanged?.Invoke(cardCount);
    }

    /// <summary>
    /// Maps slot index to card for removals announced by PrepareForRemoval and not yet finalised.
    /// </summary>
    private Dictionary<int, Card3D> cardsToBeRemoved = new Dictionary<int, Card3D>();
    public Card3D GetPrivateCardAtIndex(int privateCardIndex)
    {
        Card3D card = null;
        // A pending removal entry takes precedence over whatever the slot currently holds; an
        // index outside SlottedPrizes makes the list indexer throw.
        if (cardsToBeRemoved.ContainsKey(privateCardIndex))
        {
            card = cardsToBeRemoved[privateCardIndex];
        }
        else
        {
            card = SlottedPrizes[privateCardIndex];
        }

        if (!card)
        {
            // We may not have received a cardinfo for this prize card yet. That card will be revealed when
            // our opponent takes it. So return null and ignore the "internal error" warning.
            return null;
        }

        return card;
    }


    public Card3D GetFirstPrivateCard()
    {
        // Cards without cardInfo have no identity received yet; the first such card in slot order
        // is returned, or null when every card is known.
        return SlottedPrizes.Find(prize => prize != null && prize.cardInfo == null);
    }

    public void ClearPrizes()
    {
        // Drops every slot, gaps included; FillPrizesWithNulls can then rebuild the slot count.
        SlottedPrizes.Clear();
    }

    public void FillPrizesWithNulls(int numSlots)
    {
        // Only grows the list to numSlots; a list that is already that long is left unchanged.
        while (SlottedPrizes.Count < numSlots)
        {
            SlottedPrizes.Add(null);
        }
    }

    /// <summary>
    /// Invoked with cardCount after each gain result and each removal result.
    /// </summary>
    public UnityAction<int> PrizeCountChanged;
    public void AddPrizeCountChangedCallback(UnityAction<int> prizeCountChanged)
    {
        PrizeCountChanged += prizeCountChanged;
    }

    public void RemovePrizeCountChangedCallback(UnityAction<int> prizeCountChanged)
    {
        PrizeCountChanged -= prizeCountChanged;
    }


    private List<Card3D> GetAvailablePrizes()
    {
        // Works on a copy so SlottedPrizes keeps its gaps; the result keeps slot order, and
        // excluded indices are counted against it.
        List<Card3D> availableCards = new List<Card3D>(SlottedPrizes);
        availableCards.RemoveAll(x => x == null);

        return availableCards;
    }

    private void RemoveCardFromSlot(OwnerData data)
    {
        if (data == null) { return; }

        int index = SlottedPrizes.IndexOf(data.card);
        SlottedPrizes[index] = null;

        // only play music when my prize is remaining
        var prizeCardsLeft = SlottedPrizes.Where(s => s != null).Count();
        // The count is taken after nulling, so 1 means one prize remains. For a local player's
        // card, fast music is set and also stored as the initial state. Otherwise it is set and
        // ResetMusicStateAfterDelay runs as a coroutine on this component with the prize-gain
        // delay.
        if (prizeCardsLeft == 1 && (int)data.card.playerID == (int)PlayerID.LOCAL)
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFastest);
            GlobalAudioCollection.instance.initialMatchMusicState = GlobalAudioCollection.MusicState.BattleFastest;
        }
        else
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFastest);
            StartCoroutine(GlobalAudioCollection.instance.ResetMusicStateAfterDelay(GlobalAudioCollection.instance.MUSIC_DELAY_PrizeGain));
        }
    }

    protected override bool ShouldIgnoreTap(Card3D tappedCard, bool isAltPress)
    {
        // Taps are ignored while the tapped card or any slotted prize is still animating.
        return (tappedCard.positioner.isAnimating || SlottedPrizes.Any(x => x != null && x.positioner.isAnimating));
    }

    protected override bool CanShowDeepInspection(Card3D card, bool isAltPress)
    {
        // The whole-pile prize view opens only when it is not already open and the card rests in
        // its base mover.
        return !prizeDisplayMenu.isOpen && card.IsIdleInBaseMover;
    }

    protected override void ShowDeepInspection(Card3D tappedCard)
    {
        OpenPrizeViewWindow();
    }

    protected override void PlayTapReaction(Card3D tappedCard)
    {
        base.PlayTapReaction(tappedCard);
        // A tap ends a press, so the mover gets the unpress signal after the base reaction.
        if (tappedCard.positioner.CurrentMover is ICardInteractionAnimationTrigger trigger)
        {
            trigger.CardUnPressed(tappedCard);
        }
    }

    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        base.OnCardPressed(card, touchPosScreen, isAltPress);

        if (!prizeDisplayMenu.isOpen)
        {
            // A running press is stopped before restarting so each press animates from the current
            // scale; while the prize view is open, the pile is not pressed.
            if (pressedAnim != null) { StopCoroutine(pressedAnim); }
            pressedAnim = StartCoroutine(PressPileAnim());
        }

        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger trigger)
        {
            trigger.CardPressed(card);
        }
    }

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
    {
        base.OnCardRelease(card, touchPosScreen, isAltPress, prohibitDropHandling);

        // There is no unpress while the view is open or a selection is awaited, so the pile stays
        // pressed during a selection. The press coroutine is stopped first so the two do not both
        // set the scale.
        if (!prizeDisplayMenu.isOpen && !AwaitingSelection)
        {
            if (pressedAnim != null) { StopCoroutine(pressedAnim); }
            StartCoroutine(UnpressPileAnim());
        }

        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger trigger)
        {
            trigger.CardUnPressed(card);
        }
    }

    public void OpenPrizeViewWindow()
    {
        prizeDisplayMenu.ShowCardGridInspectionOverlay(SlottedPrizes);
    }

    private IEnumerator PressPileAnim()
    {
        if (MatchAudioCollection.instance)
            MatchAudioCollection.instance.Play(MatchAudioCollection.instance.shuffleAudio1);

        float duration = MonoSingleton<MatchManager>.instance.paths.pressDuration;

        Vector3 startScale = transform.localScale;
        float flatScaleAmt = MonoSingleton<MatchManager>.instance.paths.pressScaleOffset;
        // All values are relative to initScale, so repeated presses do not compound.
        Vector3 endScale = new Vector3(initScale.x * flatScaleAmt, initScale.y * flatScaleAmt, initScale.z * pressScaleYAmt);

        AnimationCurve pressCurve = MonoSingleton<MatchManager>.instance.paths.pressInCurve;
        // Advances by smoothed frame time and exits before f reaches duration, so the scale is
        // snapped to endScale afterwards.
        for (float f = 0; f < duration; f += Time.smoothDeltaTime)
        {
            transform.localScale = Vector3.Lerp(startScale, endScale, pressCurve.Evaluate(f / duration));
            yield return null;
        }
        transform.localScale = endScale;

        // Cleared so a later press or release finds no press running.
        pressedAnim = null;
    }

    private IEnumerator UnpressPileAnim()
    {
        float duration = MonoSingleton<MatchManager>.instance.paths.unpressDuration;

        Vector3 startScale = transform.localScale;
        //we just need to make sure a prize card is properly reset to init scale.
        Vector3 endScale = new Vector3(initScale.x, initScale.y, initScale.z);
        AnimationCurve unpressCurve = MonoSingleton<MatchManager>.instance.paths.unpressCurve;
        for (float f = 0; f < duration; f += Time.smoothDeltaTime)
        {
            // LerpUnclamped lets curve values outside 0–1 overshoot the original scale, unlike the
            // clamped press.
            transform.localScale = Vector3.LerpUnclamped(startScale, endScale, unpressCurve.Evaluate(f / duration));
            yield return null;
        }

        transform.localScale = endScale;
    }

    /// <summary>
    /// True while Shuffle waits for the last queued card animation; ShuffleCompleted and
    /// ShuffleImmediate clear it.
    /// </summary>
    bool awaitingShuffle = false;
    public IEnumerator Shuffle(List<int> excludedIndices, bool shuffleBeforeMovement, System.Action onShuffleComplete)
    {
        awaitingShuffle = true;

        // Excluded indices count positions among non-null cards, not raw slots.
        List<Card3D> availableCards = GetAvailablePrizes();
        // Nothing is left to shuffle when every card is excluded; the shuffle completes at once.
        if (excludedIndices != null && availableCards.Count == excludedIndices.Count)
        {
            awaitingShuffle = false;
            if (onShuffleComplete != null)
                onShuffleComplete();
            yield break;
        }

        List<Card3D> shuffledCards;
        // Excluded cards keep their place and only the rest go to the shuffler; with cards [A, B,
        // C] and excluded [1], A and C are shuffled.
        if (excludedIndices == null || excludedIndices.Count == 0)
        {
            shuffledCards = availableCards;
        }
        else
        {
            shuffledCards = new List<Card3D>();
            for (int i = 0; i < availableCards.Count; i++)
            {
                if (!excludedIndices.Contains(i))
                {
                    shuffledCards.Add(availableCards[i]);
                }
            }
        }

        // After reversing, the last element, which receives the completion trigger below, is the
        // first non-excluded card in slot order.
        shuffledCards.Reverse();

        shuffler.PrepareForUpcomingShuffle(shuffleBeforeMovement, playerID);
        foreach(Card3D card in shuffledCards)
        {
            card.positioner.SetMover(shuffler);
        }

        // Null is treated as no exclusions, and the slots are compacted before the prize mover
        // recomputes positions.
        SortIndexedPrizesToFrontAndCondenseSlots(excludedIndices ?? new List<int>());

        if (baseSlotMover is PrizeCardMover prizeMover)
        {
            prizeMover.RefreshCardPositions(-1, 0.1f);
        }
        // Completion is detected through a trigger queued behind that card's shuffle animation,
        // which calls ShuffleCompleted.
        shuffledCards[shuffledCards.Count - 1].positioner.QueueAnimation(new CardAnimEventTrigger(ShuffleCompleted, false), null);

        // Polls once per frame. A ShuffleImmediate call also ends this wait, after which the
        // callback still runs.
        while (awaitingShuffle)
        {
            yield return null;
        }

        if (onShuffleComplete != null)
            onShuffleComplete();
    }
    private void ShuffleCompleted(CardPositioner pos)
    {
        awaitingShuffle = false;
    }

    public void ShuffleImmediate(List<int> excludedIndices, bool shuffleBeforeMovement)
    { 
        // Clears any pending Shuffle wait first. Unlike Shuffle, excludedIndices must be non-null,
        // each card is snapped into place instead of animated, and the mover refresh passes 0
        // instead of 0.1.
        awaitingShuffle = false;
        // GetOwnedCards skips nulls, giving the same list as GetAvailablePrizes.
        List<Card3D> availableCards = GetOwnedCards().ToList();
        if (availableCards.Count == excludedIndices.Count)
        {
            return;
        }

        List<Card3D> shuffledCards;
        if (excludedIndices.Count == 0)
        {
            shuffledCards = availableCards;
        }
        else
        {
            shuffledCards = new List<Card3D>();
            for (int i = 0; i < availableCards.Count; i++)
            {
                if (!excludedIndices.Contains(i))
                {
                    shuffledCards.Add(availableCards[i]);
                }
            }
        }

        shuffledCards.Reverse();

        shuffler.PrepareForUpcomingShuffle(shuffleBeforeMovement, playerID);
        foreach (Card3D card in shuffledCards)
        {
            card.positioner.SetMover(shuffler);
            shuffler.ForceMovedCardIntoPosition(card.positioner);
        }

        SortIndexedPrizesToFrontAndCondenseSlots(excludedIndices);

        if (baseSlotMover is PrizeCardMover prizeMover)
        {
            prizeMover.RefreshCardPositions(-1, 0);
        }
    }

    /// <summary>
    /// Moves the cards at the listed condensed positions to the front in list order, drops all nulls, then pads with nulls
    /// back to the original length so the slot count is unchanged.
    /// </summary>
    private void SortIndexedPrizesToFrontAndCondenseSlots(List<int> indexes)
    {
        // Next front position for an excluded card. Each listed index is resolved against the list
        // as already rearranged by earlier moves. [A, null, C, D] with indexes [2] moves D to the
        // front, giving [D, A, null, C], then [D, A, C], and finally [D, A, C, null] with orders
        // 0–2.
        int newIndex = 0;
        // Holds the original length, nulls included, as the padding target.
        int nonNullSlotCount = SlottedPrizes.Count;

        foreach (var index in indexes)
        {
            int sparseIndex = ConvertCondensedIndexToSparseIndex(index);
            Card3D removedPrize = SlottedPrizes[sparseIndex];
            SlottedPrizes.RemoveAt(sparseIndex);
            SlottedPrizes.Insert(newIndex, removedPrize);
            ++newIndex;
        }

        //Shorten node list to remove extra null slots (Needed so PrizeViewer shows correct num prizes):
        for (int i = 0; i < SlottedPrizes.Count; ++i)
        {
            // Decrementing i re-checks the element that shifted into this position.
            if (SlottedPrizes[i] == null)
            {
                SlottedPrizes.RemoveAt(i);
                --i;
            }
        }

        while (SlottedPrizes.Count < nonNullSlotCount)
        {
            SlottedPrizes.Add(null);
        }

        // Card orders are renumbered only up to the first null; after compaction, all cards come
        // before it.
        for (int i = 0; i < SlottedPrizes.Count; ++i)
        {
            if (SlottedPrizes[i] == null)
            {
                break;
            }
            else
            {
                SlottedPrizes[i].positioner.SetCardOrder(i);
            }
        }
    }

    /// <summary>
    /// Returns the slot index of the card at the given position among non-null slots. With
    /// [A, null, C], input 1 returns 2; an out-of-range input returns the number of cards minus one.
    /// </summary>
    public int ConvertCondensedIndexToSparseIndex(int condensedIndex)
    {
        int sparseIndex = -1;
        for (int i = 0; i < SlottedPrizes.Count; i++)
        {
            if (SlottedPrizes[i] == null) { continue; }
            ++sparseIndex;
            if (condensedIndex == sparseIndex) { return i; }
        }

        return sparseIndex;
    }

    List<string> blockingKeys = new List<string>();

    /// <summary>
    /// Each entry pairs a slot index with a string passed to MatchManager.GetCard. Entries whose
    /// card has already left prize ownership, or whose slot is empty, are skipped; the rest are
    /// recorded as pending. Dictionary.Add throws if a slot index is already pending, and the
    /// returned function is always null.
    /// </summary>
    public System.Func<bool> PrepareForRemoval(List<KeyValuePair<int, string>> removalIndexes)
    {
        foreach (var removalData in removalIndexes)
        {
            if (IsPrizeAlreadyRemoved(boardPos, removalData))
            {
                continue; // Healthy Post-Removal Confirmations should return here
            }

            if (SlottedPrizes[removalData.Key] == null)
            {
                continue; // Sometimes the "BrainStorm" card from the end of a battle will include the EnemyPrizeCards as removed cards, even tho they already exist
            }

            cardsToBeRemoved.Add(removalData.Key, SlottedPrizes[removalData.Key]);
        }

        return null;
    }

    StringBuilder issueBuilder = new StringBuilder();
    public bool ValidateCompletedRemoval(out string issueNotes)
    {
        // The builder is reused across calls, so it is cleared first.
        issueBuilder.Clear();

        // A remaining entry means RemoveCardFromLocalRegistry has not finalised that card; each
        // one is listed as slot index and card name.
        if (cardsToBeRemoved.Any())
        {
            issueBuilder.AppendLine(string.Format("CardsToBeRemoved still has {0} entries:", cardsToBeRemoved.Count));
            foreach (var entry in cardsToBeRemoved)
            {
                issueBuilder.AppendLine(string.Format("{0} : {1}", entry.Key, entry.Value.name));
            }

            issueNotes = issueBuilder.ToString();
            return false;
        }

        issueNotes = "";
        return true;
    }

    private static bool IsPrizeAlreadyRemoved(BoardPos pos, KeyValuePair<int, string> removedCardInfo)
    {
        // Returns false while the card found for this slot and string is still owned by a prize
        // controller, that is, while its removal has not happened.
        Card3D foundPrize = MonoSingleton<MatchManager>.instance.GetCard(removedCardInfo.Value, pos, removedCardInfo.Key, true);

        if (foundPrize.owner is PrizeController)
        {
            return false;
        }

        return true;
    }

    public void FinalizeRemoval(Card3D card)
    {
        // Only the first entry holding this card is removed, and breaking right after Remove stops
        // enumeration of the changed dictionary.
        foreach (var entry in cardsToBeRemoved)
        {
            if (entry.Value == card)
            {
                cardsToBeRemoved.Remove(entry.Key);
                break;
            }
        }
    }
}

/*
 * Shows a player's or opponent's prize cards in a grid of slots, either to look at them (VIEW) or
 * to pick some in answer to a match selection request (SELECT). OpenWithSelectionRequest takes a
 * lock on match operations, works out whose prizes are shown and which cards may be picked, then
 * SetupPrizeMenuForSelection opens the menu and moves the cards into slots over time. Taps arrive
 * through ReportSelection, which toggles picks and re-checks the Done button. SubmitSelection
 * writes the picks into the request, sends it and releases the lock through CleanupSelection.
 * AnimateSelection later plays the outcome and closes the menu. A match interrupt undoes the
 * selection and closes it, and currState decides how each tap is handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Audio.API;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Tracing;
using Jacovone;

// A class to handle presentation and interactions for a Battle Menu
public class PrizeCardSelectionMenu : BattleMenu, IBoardSelectionListener, ISelectionRequestHandler, IMultiCardDisplayOverlay
{
    /// <summary>
    /// CLOSED means nothing is shown. VIEW means the prizes are only being inspected. SELECT means
    /// the menu is waiting for picks. ReportSelection and ShowModeSpecificElements branch on this
    /// value.
    /// </summary>
    public enum PrizeState
    {
        CLOSED,
        VIEW,
        SELECT
    }

    // Reference to the MenuCustomization for this menu
    [SerializeField] private PrizeSelectionOverlayCustomView prizeCustomView;
    [SerializeField] private AnimatedSetActive activeSetter;
    [SerializeField] private Button doneButton;
    [SerializeField] private Button fullScreenCloseButton;
    [SerializeField] private Transform slotParent;
    [SerializeField] private GameObject slotPrefab;
    /// <summary>
    /// When true, the slot row is hidden in inspection mode. SetupPrizeMenuForSelection turns it
    /// back on.
    /// </summary>
    [SerializeField] private bool disableSlotParentInInspectionMode;

    //External Scene References
    [Header("External Scene References")]
    [SerializeField] private PrizeController prizeOwnerPlayer;
    [SerializeField] private PrizeController prizeOwnerOpponent;
    [SerializeField] private CardRevealMover revealMover;
    [SerializeField] private CardInspectionMenu cardInspection;
    /// <summary>
    /// Grows in SetNumPrizeSlots and never shrinks; surplus slots are only deactivated. Slot i
    /// holds prize i of slottedPrizes.
    /// </summary>
    [SerializeField] private List<PrizeSlot> prizeSlots = new List<PrizeSlot>();

    /// <summary>
    /// Indexed like the slots, and entries may be null for empty slots. Picked cards are nulled out
    /// by NullSlotForPrize so that ReturnSlottedPrizes skips them.
    /// </summary>
    private List<Card3D> slottedPrizes;

    private List<Card3D> selectedPrizes = new List<Card3D>();
    /// <summary>
    /// Set to the number of non-null prizes when a selection opens. EvaluateSubmitButton uses it to
    /// lower the required count when fewer prizes remain.
    /// </summary>
    private int numPrizesRemaining = 100;
    /// <summary>
    /// Cards that may be picked, added in the order of the matched options.
    /// PopulatePlayerSelectionResponse uses a card's position here as an index into validOptions.
    /// </summary>
    private List<Card3D> validSelectableCard3Ds = new List<Card3D>();

    //Visual FX references
    [Header("Visual FX references")]
    [SerializeField] private GameObject pSystem;                       //Object holding sparkling particles (made up of multiple particle systems)
    [SerializeField] private AnimationCurve flashAnimCurve;
    [SerializeField] private PathMagic drawFromPrizePath;
    [SerializeField] private PathMagic drawFromRevealedPrizePath;     // Unused just saved for reference


    PrizeState currState = PrizeState.CLOSED;

    //Current Selection description
    private int minPrizesToSelect = 0;
    private int maxPrizesToSelect = 0;
    private MatchLogic.PlayerSelection playerSelection;
    private MatchLogic.EntitySelection entitySelection;
    private System.Action<MatchLogic.PlayerSelection> onFinished;
    /// <summary>
    /// Built on first use and reused for every card sent to the reveal mover.
    /// </summary>
    private CardAnimEventTrigger sparkleEffectTriggerEvent = null;

    /// <summary>
    /// Once set, further taps are ignored and a second SubmitSelection returns early. Each new
    /// selection setup resets it.
    /// </summary>
    private bool selectionSubmitted = false;

    /// <summary>
    /// Set from outside through SetDelayedCardIntro and stopped in OnClose, so a pending intro
    /// cannot move cards after the menu has closed.
    /// </summary>
    private Coroutine delayedCardIntro = null;

    /// <summary>
    /// Chosen per request. On close in SELECT it is asked to drop its selection request.
    /// </summary>
    private PrizeController currentPrizeOwner;

    protected override BattleMenuCustomView CustomView => prizeCustomView;

    public bool IsOpen { get { return currState != PrizeState.CLOSED; } }

    public bool IsInInspection { get { return currState == PrizeState.VIEW; } }

    public bool IsAwaitingSelection { get { return currState == PrizeState.SELECT; } }


    /// <summary>
    /// Keeps the menu up while cards move in the background, but only while picks are pending.
    /// </summary>
    public override bool RemainOpenThroughBackgroundCardMotion => IsAwaitingSelection;

    public override bool ShowBackButton => IsInInspection;

    public IEnumerable<CardMover> PrizeSlots => prizeSlots.Select(x => x.SlotMover);

    /// <summary>
    /// The lock added here is released in CleanupSelection, either after a submit or on a match
    /// interrupt. variableSelection must really be an EntitySelection, or the cast throws.
    /// </summary>
    public void OpenWithSelectionRequest(MatchLogic.PlayerSelection playerSelection, Action<MatchLogic.PlayerSelection> onFinished, Action<MatchLogic.PlayerSelection> onContinueWithoutClosing)
    {
        MonoSingleton<MatchManager>.instance.OpLock.AddLock(null);

        this.entitySelection = (MatchLogic.EntitySelection)playerSelection.variableSelection;
        this.playerSelection = playerSelection;
        this.onFinished = onFinished;

        // The local player's own prizes are used only when the first group is all player-1 cards
        // and we are player 1, or all player-2 cards and we are not. Every other case, including
        // no groups, shows the opponent's prizes.
        if (entitySelection.selectionGroups.Count > 0 && ((entitySelection.selectionGroups[0].allCardsAreP1 && NetworkMatchController.isPlayer1) || (entitySelection.selectionGroups[0].allCardsAreP2 && !NetworkMatchController.isPlayer1)))
        {
            currentPrizeOwner = prizeOwnerPlayer;
        }
        else
        {
            currentPrizeOwner = prizeOwnerOpponent;
        }

        // Unsubscribed again in SubmitSelection and CleanupSelection.
        MatchNetworkParser.matchOperationInterrupt += MatchInterrupt;
        pSystem.SetActive(false);


        // A copy, so nulling picked slots later does not change the controller's list.
        var ownerPrizes = new List<Card3D>(currentPrizeOwner.SlottedPrizes);

        validSelectableCard3Ds.Clear();
        if (entitySelection.selectionGroups.Count != 0)
        {
            foreach (var validOption in entitySelection.selectionGroups[0].validOptions)
            {
                var card = ownerPrizes.FirstOrDefault(vCard => vCard != null && vCard.entityID == validOption.entityID);

                // If we couldn't find the card the usual way... (which is when we've fetched all of the cards already that were unrevealed to us; and we now have this extra prize card item, not present because we have not revealed it)...
                if (card == null)
                {
                    // Find another card, that we actually don't know but originated from us...
                    card = ownerPrizes.FirstOrDefault((vCard => vCard != null && vCard.entityID.StartsWith("PRIVATE") && !validSelectableCard3Ds.Contains(vCard)));
                }

                // Options that match no card in either way are skipped, so there can be fewer
                // selectable cards than options.
                if (card != null)
                {
                    currentPrizeOwner.RegisterCardForSelection(this, card, true);
                    validSelectableCard3Ds.Add(card);
                }
            }

            string customLabel = dynamicStringProvider.UpdateSelectionLocStrings(playerSelection.variableSelection.variableSelectionSettings.plLocID, playerSelection.variableSelection.locParams);

            // Only the first selection group is used. For example, minAmount -1 and maxAmount 2
            // give a minimum of 2, so exactly two picks are required.
            minPrizesToSelect = entitySelection.selectionGroups[0].minAmount != -1 ? entitySelection.selectionGroups[0].minAmount : entitySelection.selectionGroups[0].maxAmount;
            SetupPrizeMenuForSelection(ownerPrizes, entitySelection.selectionGroups[0].maxAmount, customLabel);
        }
    }

    private void SetupPrizeMenuForSelection(List<Card3D> prizes, int requiredNumPrizesToSelect, string message)
    {
        // Inspection mode may have hidden the slot row.
        if (!slotParent.gameObject.activeSelf)
        {
            slotParent.gameObject.SetActive(true);
        }

        selectionSubmitted = false;

        // Cancels a SetMoversOverTime still running from an earlier opening, so two runs do not
        // fight over the same cards.
        StopAllCoroutines();

        currState = PrizeState.SELECT;

        ShowModeSpecificElements(currState);

        slottedPrizes = prizes;
        selectedPrizes.Clear();
        ClearHighlights();
        maxPrizesToSelect = requiredNumPrizesToSelect;
        // For example, [A, null, B, null, C] gives 3.
        numPrizesRemaining = prizes.Where(prize => prize != null).Count();

        prizeCustomView.SetupForSelection(this, "PrizeCardOverlayTitle", prizes, requiredNumPrizesToSelect, message);
        activeSetter.Show();

        // Run before any tap, so a minimum of 0 leaves Done usable at once.
        EvaluateSubmitButton();
        StartCoroutine(SetMoversOverTime(prizes));

        // Open the option menu
        Open();
    }

    /// <summary>
    /// The list must hold at least one non-null card, or First throws. That card's playerID names
    /// the owner.
    /// </summary>
    public void ShowCardGridInspectionOverlay(List<Card3D> prizes)
    {
        if (disableSlotParentInInspectionMode)
        {
            slotParent.gameObject.SetActive(false);
        }

        activeSetter.Show();
        currState = PrizeState.VIEW;

        var player = prizes.First(prize => prize != null);
        string playerName = NetworkMatchController.GetPlayerName(player.playerID);

        ShowModeSpecificElements(currState);
        slottedPrizes = prizes;
        ClearHighlights();
        prizeCustomView.SetupForInspection(this, "PrizeCardOverlayTitle", prizes, player);

        // Each card's owner tap behavior is overridden with this menu; OnClose clears the override
        // again.
        for (var i = 0; i < prizes.Count; i++)
        {
            if (prizes[i])
            {
                prizes[i].OverrideOwnerTapBehavior(this, false);
            }
        }

        // Open the prize cards menu
        Open();
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);
        prizeCustomView.OnOpen(PreviousMenu);
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        base.OnLeave(NextMenu);
        prizeCustomView.OnLeave(NextMenu);
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        base.OnReturn(PreviousMenu);
        prizeCustomView.OnReturn(PreviousMenu);
    }

    /// <summary>
    /// Drops the stored handle so a later StopDelayedCardMotion does not act on an old coroutine.
    /// </summary>
    void OnDisable()
    {
        delayedCardIntro = null;
    }

    void ShowModeSpecificElements(PrizeState state)
    {
        // Done is shown only while picking; the full-screen close works only while viewing.
        doneButton.gameObject.SetActive(state == PrizeState.SELECT);
        if (fullScreenCloseButton)
        {
            fullScreenCloseButton.enabled = state == PrizeState.VIEW;
        }
    }

    public void StopDelayedCardMotion()
    {
        if (delayedCardIntro != null)
        {
            StopCoroutine(delayedCardIntro);
            delayedCardIntro = null;
        }
    }

    public void SetDelayedCardIntro(Coroutine introCoroutine)
    {
        delayedCardIntro = introCoroutine;
    }

    /// <summary>
    /// Activates enough slots, waits one frame, then hands each non-null card to the slot with the
    /// same index.
    /// </summary>
    public IEnumerator SetMoversOverTime(List<Card3D> prizes)
    {
        SetNumPrizeSlots(prizes.Count);
        yield return null;

        var paths = MonoSingleton<MatchManager>.instance.paths;
        float initDelay = paths.initDelayBetweenCards;
        float subtratctAmt = paths.subtractFromDelayPerCard;
        float currDelay = initDelay;

        // Works from the last slot to the first, and each placed card shortens the next wait. For
        // example, initDelay 0.5 and subtract 0.25 give waits of 0.5, then 0.25, and after that
        // the delay is 0 and the remaining cards are placed with no wait. Null slots add no wait.
        for (var i = prizes.Count - 1; i >= 0; i--)
        {
            if (prizes[i])
            {
                prizes[i].positioner.StopAllAnimations();

                // Cards marked flip get a slot turned 180 degrees about Y.
                if (prizes[i].cardInfo != null && prizes[i].cardInfo.cardEntity.HasMetaData(MetaDataKey.flip))
                {
                    prizeSlots[i].SlotMover.transform.localRotation = Quaternion.Euler(0, 180f, 0);
                }
                else
                {
                    prizeSlots[i].SlotMover.transform.localRotation = Quaternion.identity;
                }

                prizes[i].positioner.SetMover(prizeSlots[i].SlotMover);

                if (currDelay > 0)
                {
                    yield return new WaitForSeconds(currDelay);
                    currDelay -= subtratctAmt;
                }
            }
        }
    }

    /// <summary>
    /// Reads the base menu's open flag, not currState.
    /// </summary>
    public bool IsInspectionGridOpen()
    {
        return isOpen;
    }

    public void CloseInspectionGrid()
    {
        Close();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);

        StopDelayedCardMotion();
        prizeCustomView.OnClose(NextMenu);

        activeSetter.Hide();

        // Only a menu still in SELECT has a pending request on the owner to clear.
        if (currState == PrizeState.SELECT)
        {
            currentPrizeOwner.ClearSelectionRequest();
        }

        foreach (var prize in slottedPrizes)
        {
            if (prize)
            {
                prize.ClearOwnerTapBehaviorOverride(null);
            }
        }

        currState = PrizeState.CLOSED;
    }

    /// <summary>
    /// For example, 3 slots and a need for 5 instantiate 2 more; 5 slots and a need for 3
    /// deactivate slots 3 and 4. Active slots are told their index each time.
    /// </summary>
    void SetNumPrizeSlots(int numSlots)
    {
        while (prizeSlots.Count < numSlots)
        {
            var newSlot = Instantiate(slotPrefab, slotParent);
            prizeSlots.Add(newSlot.GetComponent<PrizeSlot>());
        }

        int index = 0;
        for (index = 0; index < numSlots; index++)
        {
            prizeSlots[index].gameObject.SetActive(true);
            prizeSlots[index].SetIndex(index);
        }

        for (; index < prizeSlots.Count; index++)
        {
            prizeSlots[index].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// In VIEW, a tap on a flip-marked card opens the inspection menu, and any other tap plays the
    /// mover's invalid-selection response if the mover supports one. In SELECT, a tap toggles the
    /// card's pick. The sound plays before the checks, so ignored taps also play it. Once the
    /// maximum is reached, taps on unpicked cards change nothing.
    /// </summary>
    public void ReportSelection(Card3D selection)
    {
        if (currState == PrizeState.VIEW)
        {
            if (selection.cardInfo?.cardEntity != null && selection.cardInfo.cardEntity.HasMetaData(MetaDataKey.flip))
            {
                if (!cardInspection.isOpen)
                {
                    cardInspection.Show(selection);
                }
            }
            else
            {
                (selection.positioner.CurrentMover as ICardInteractionAnimationTrigger)?.InvalidSelection(selection);
            }
        }
        else if (currState == PrizeState.SELECT)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);
            if (selectionSubmitted || !validSelectableCard3Ds.Contains(selection))
            {
                return;
            }

            if (selectedPrizes.Contains(selection))
            {
                SetSlotHighlightForCard(selection, false);
                selectedPrizes.Remove(selection);
            }
            else
            {
                if (selectedPrizes.Count < maxPrizesToSelect)
                {
                    SetSlotHighlightForCard(selection, true);
                    selectedPrizes.Add(selection);
                }
            }

            EvaluateSubmitButton();
        }
    }

    /// <summary>
    /// The view is told and Done is disabled even on a repeat call. The response must be filled
    /// before SelectInput sends it. CleanupSelection then calls onFinished, releases the lock and
    /// clears playerSelection. With no picks the menu closes at once. Otherwise it stays open for
    /// AnimateSelection, and only the picked cards lose their tap override here.
    /// </summary>
    public void SubmitSelection()
    {
        prizeCustomView.OnSubmitSelection();
        doneButton.interactable = false;

        if (selectionSubmitted)
            return;

        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        selectionSubmitted = true;

        PopulatePlayerSelectionResponse();

        MatchUserOperations.SelectInput(playerSelection, "");

        CleanupSelection();
        if (selectedPrizes.Count == 0)
        {
            Close();
        }
        else
        {
            foreach (var prize in selectedPrizes)
            {
                prize.ClearOwnerTapBehaviorOverride(null);
            }
        }
    }

    /// <summary>
    /// Plays the outcome after the server answers: a reveal-only flip in place, or moving the
    /// picked cards out through the reveal mover. A second lock is added here when picked cards
    /// animate non-instantly, and CloseOnPrizeSelectionComplete removes it after one second.
    /// </summary>
    public void AnimateSelection(IEnumerable<(string cardId, BoardPos pos, int index)> cardLocations = null, bool immediate = false, CardAnimEventTrigger onFinishEvent = null)
    {
        var options = (EntitySelectionSettings)entitySelection.variableSelectionSettings;

        // Each listed card is prepared at its board position before anything animates.
        if (cardLocations != null)
        {
            foreach (var (cardId, pos, index) in cardLocations)
            {
                MonoSingleton<MatchManager>.instance.PrepareCard(cardId, pos, index, true);
            }
        }

        int lastIndex = selectedPrizes.Count - 1; // the index of the last card to animate
        if (lastIndex >= 0 && !(options.revealOnly && immediate))
        {
            MonoSingleton<MatchManager>.instance.OpLock.AddLock(null);
        }
        if (options.revealOnly)
        {
            // In reveal-only mode the cards stay in their slots and flip in place, walking the
            // list from the end. In immediate mode, nothing is removed from selectedPrizes.
            for (int i = (selectedPrizes.Count - 1); i >= 0; i--)
            {
                MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);
                selectedPrizes[i].positioner.StopAllAnimations();
                if (immediate)
                {
                    CardAnimTimed flipAnimation = new CardAnimTimed(0, Space.Self, Vector3.zero, Quaternion.Euler(0, 180f, 0), Vector3.zero)
                    {
                        AnimReferenceName = "PrizeRevealFlipInstant",
                        isTransformAnOffset = true
                    };
                    selectedPrizes[i].positioner.QueueAnimation(flipAnimation);

                    // This is the first card handled in the loop. After a 0.125 second pause, it
                    // returns all still-slotted prizes to their owners and reveals itself.
                    if (i == (selectedPrizes.Count - 1)) // the index of the last card to animate
                    {
                        selectedPrizes[i].positioner.QueueAnimation(new CardAnimDelay(0.125f)
                        {
                            OnComplete = (anim, pos) =>
                            {
                                ReturnSlottedPrizes();
                                pos.card.SetVisuallyRevealed(true);
                            }
                        });
                    }
                }
                else
                {
                    // The non-immediate reveal lifts the card 250 units along local Z, turns it
                    // 180 degrees, sets it back down 250 units, then holds for the opponent reveal
                    // wait.
                    CardAnimTimed liftAnim = new CardAnimTimed();
                    liftAnim.AnimReferenceName = "PrizeRevealLift";
                    liftAnim.durationInSeconds = 0.1f;
                    liftAnim.easeType = DG.Tweening.Ease.OutCubic;
                    liftAnim.isTransformAnOffset = true;
                    liftAnim.targetTransform.position = new Vector3(0, 0, 250);
                    liftAnim.targetTransform.rotation = Quaternion.Euler(0, 0, 0);
                    liftAnim.targetTransform.scale = Vector3.zero;

                    CardAnimTimed flipAnim = new CardAnimTimed();
                    flipAnim.AnimReferenceName = "PrizeRevealFlip";
                    flipAnim.durationInSeconds = 0.25f;
                    flipAnim.easeType = DG.Tweening.Ease.InOutCubic;
                    flipAnim.isTransformAnOffset = true;
                    flipAnim.targetTransform.scale = Vector3.zero;
                    flipAnim.targetTransform.rotation = Quaternion.Euler(0, 180, 0);

                    CardAnimTimed placeAnim = new CardAnimTimed();
                    placeAnim.AnimReferenceName = "PrizeRevealPlaceFlipped";
                    placeAnim.durationInSeconds = 0.1f;
                    placeAnim.easeType = DG.Tweening.Ease.InCubic;
                    placeAnim.isTransformAnOffset = true;
                    placeAnim.targetTransform.position = new Vector3(0, 0, -250);
                    placeAnim.targetTransform.scale = Vector3.zero;

                    selectedPrizes[i].positioner.QueueAnimation(liftAnim);
                    selectedPrizes[i].positioner.QueueAnimation(flipAnim);
                    selectedPrizes[i].positioner.QueueAnimation(placeAnim);
                    selectedPrizes[i].positioner.QueueAnimation(new CardAnimDelay(MonoSingleton<MatchManager>.instance.paths.opponentRevealWaitDuration));
                    // lastIndex was taken before any removal. Because the loop removes from the
                    // end while walking down, this matches the first card handled. Only that card
                    // closes the menu when done, so only it triggers the lock release.
                    if (i == lastIndex) // the index of the last card to animate
                    {
                        selectedPrizes[i].positioner.QueueAnimation(new CardAnimEventTrigger((pos) =>
                        {
                            ReturnSlottedPrizes();
                            pos.card.SetVisuallyRevealed(true);
                            CloseOnPrizeSelectionComplete();
                        }, true));

                        if (onFinishEvent != null)
                        {
                            selectedPrizes[i].positioner.QueueAnimation(onFinishEvent);
                        }
                    }
                    selectedPrizes.RemoveAt(i);
                }
            }
        }
        else
        {
            // Otherwise each picked card leaves its slot and moves to the reveal mover, which
            // queues a trigger that plays the confetti sound, unless keepHidden is set. Hidden
            // cards hold for 0 seconds instead of the reveal wait.
            pSystem.SetActive(true);
            for (int i = (selectedPrizes.Count - 1); i >= 0; i--)
            {
                MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);

                // Nulling the slot keeps other indices in place and keeps ReturnSlottedPrizes from
                // sending this card back.
                NullSlotForPrize(selectedPrizes[i]);

                //Clear animations and let the mover rule the day
                selectedPrizes[i].positioner.StopAllAnimations();

                selectedPrizes[i].positioner.SetParent(null, true);

                //Add sparkling effect particle system when the card is moving to reveal
                if (!options.keepHidden)
                {
                    if (sparkleEffectTriggerEvent == null)
                    {
                        sparkleEffectTriggerEvent = new CardAnimEventTrigger(PlayFXOnPrizeCardDrawn, true);
                    }
                    selectedPrizes[i].positioner.SetMover(revealMover);
                    selectedPrizes[i].positioner.QueueAnimation(sparkleEffectTriggerEvent, revealMover);
                }

                float holdTime = options.keepHidden ? 0 : MonoSingleton<MatchManager>.instance.paths.opponentRevealWaitDuration;
                selectedPrizes[i].positioner.QueueAnimation(new CardAnimDelay(holdTime));

                if (i == lastIndex) // the index of the last card to animate
                {
                    selectedPrizes[i].positioner.QueueAnimation(new CardAnimEventTrigger((pos) =>
                    {
                        CloseOnPrizeSelectionComplete();
                    }, true));
                    if (onFinishEvent != null)
                    {
                        selectedPrizes[i].positioner.QueueAnimation(onFinishEvent);
                    }
                }
                selectedPrizes.RemoveAt(i);
            }
            // By now every picked card has been nulled, so only unpicked prizes go back to their
            // owners.
            ReturnSlottedPrizes();
        }
        ClearHighlights();
    }

    void PlayFXOnPrizeCardDrawn(CardPositioner positioner)
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.prizeCardConfetti);
    }

    /// <summary>
    /// Closes now but releases the lock only after one second, so match operations stay paused
    /// while the last motion settles.
    /// </summary>
    void CloseOnPrizeSelectionComplete()
    {
        Close();//Close the prize selection window here
        AnywhereCoroutine.Instance.YieldForSeconds(1, true).ThenExecute(Command.Obtain(() =>
        {
            MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(null);
        }));
    }


    /// <summary>
    /// Cards whose entityID starts with PRIVATE are unknown to this client. They are answered with
    /// the cardAddress of the option at the same position. For example, the card at index 2 of
    /// validSelectableCard3Ds sends validOptions[2].cardAddress.
    /// </summary>
    void PopulatePlayerSelectionResponse()
    {
        if (entitySelection.selectionGroups.Count != 0)
        {
            entitySelection.selectionGroups[0].selectedOptions.Clear();
            foreach (Card3D c in selectedPrizes)
            {
                if (!c.entityID.StartsWith("PRIVATE"))
                {
                    entitySelection.selectionGroups[0].AddToSelectedOptionsByEntityID(c.entityID);
                }
                else
                {
                    entitySelection.selectionGroups[0].selectedOptions.Add(entitySelection.selectionGroups[0].validOptions[validSelectableCard3Ds.IndexOf(c)].cardAddress);
                }
            }
        }
    }

    /// <summary>
    /// Only the first matching slot is cleared, and its index is left in place.
    /// </summary>
    void NullSlotForPrize(Card3D card)
    {
        for (int i = 0; i < slottedPrizes.Count; i++)
        {
            if (card == slottedPrizes[i])
            {
                slottedPrizes[i] = null;
                break;
            }
        }
    }

    /// <summary>
    /// Gives the slot index of the picked card at selectedIndex. An index out of range, or a card
    /// not in any slot, also gives 0, the same as slot 0.
    /// </summary>
    public int GetIndexForSelectedPrize(int selectedIndex)
    {
        if (selectedIndex < selectedPrizes.Count)
        {
            var prizeToBeAnimated = selectedPrizes[selectedIndex];
            for (int i = 0; i < slottedPrizes.Count; i++)
            {
                if (prizeToBeAnimated == slottedPrizes[i])
                {
                    return i;
                }
            }
        }

        return 0;
    }

    public void ReturnSlottedPrizes()
    {
        foreach (var card in slottedPrizes)
        {
            if (card != null)
            {
                card.ReturnToOwner();
                card.ClearOwnerTapBehaviorOverride(null);
            }
        }
    }

    /// <summary>
    /// If min equals max, the pick count must match exactly, capped by the prizes remaining. For
    /// example, max 2 with one prize left needs exactly 1. Otherwise any count from min to max
    /// enables Done.
    /// </summary>
    public void EvaluateSubmitButton()
    {
        int totalSelected = selectedPrizes.Count;
        if (minPrizesToSelect == maxPrizesToSelect)
        {
            int requiredSelections = Mathf.Min(numPrizesRemaining, maxPrizesToSelect);
            doneButton.interactable = (totalSelected == requiredSelections);
        }
        else
        {
            doneButton.interactable = ((totalSelected >= minPrizesToSelect) && (totalSelected <= maxPrizesToSelect));
        }
    }

    void SetSlotHighlightForCard(Card3D card, bool highlightEnabled)
    {
        try
        {
            // Finds the slot whose mover the card currently rides. If none is found, the null
            // result throws inside the try, and the exception is swallowed, so nothing is
            // highlighted.
            var selectedSlot = prizeSlots.Find(x => x.SlotMover == card.positioner.CurrentMover);
            selectedSlot.SetHighlight(highlightEnabled);

            // Toggle View highlight on card
            card.view.ToggleSelectableHighlight(!highlightEnabled);
        }
        catch (Exception)
        {
        }
    }

    void ClearHighlights()
    {
        for (var i = 0; i < prizeSlots.Count; i++)
        {
            prizeSlots[i].SetHighlight(false);
        }
    }

    /// <summary>
    /// Tops the picks up to the minimum from validSelectableCard3Ds in order, then submits.
    /// Example: valid [A, B, C], min 2, picked [B] needs 1 more. A is not picked, so it is added
    /// and the loop stops. B is then appended, giving [A, B]. An already-picked card met in the
    /// loop is moved into the new list without counting down. If nothing is missing, the picks are
    /// submitted unchanged.
    /// </summary>
    public void OnTimeExpired()
    {
        CloseUntilOnTriggeringMenu();
        int requiredForSubmit = Mathf.Min(this.validSelectableCard3Ds.Count, minPrizesToSelect - selectedPrizes.Count);
        if (requiredForSubmit > 0)
        {
            List<Card3D> newSelections = new List<Card3D>();
            foreach (var card in this.validSelectableCard3Ds)
            {
                if (selectedPrizes.Contains(card))
                {
                    selectedPrizes.Remove(card);
                }
                else
                {
                    requiredForSubmit--;
                }
                newSelections.Add(card);
                if (requiredForSubmit < 1)
                {
                    break;
                }
            }
            if (selectedPrizes.Count > 0)
            {
                newSelections.AddRange(selectedPrizes);
            }
            this.selectedPrizes = newSelections;
        }
        SubmitSelection();
    }

    /// <summary>
    /// onFinished gets the request before playerSelection is cleared. The lock removed here is the
    /// one added when the selection opened.
    /// </summary>
    public void CleanupSelection()
    {
        onFinished?.Invoke(playerSelection);
        MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(null);
        if(MatchNetworkParser.matchOperationInterrupt != null)
        {
          MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;      
        }


        playerSelection = null;
    }

    /// <summary>
    /// Releases the request, unhighlights and drops all picks, sends every slotted card back and
    /// closes. The flag argument is not read.
    /// </summary>
    void MatchInterrupt(bool shouldNotDismissSelection)
    {
        CleanupSelection();

        foreach (var card in selectedPrizes)
        {
            SetSlotHighlightForCard(card, false);
        }
        selectedPrizes.Clear();
        ReturnSlottedPrizes();
        Close();
    }

}

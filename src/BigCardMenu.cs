/*
 * Inspects a card as a battle menu by spawning a separate clone from the card spawner rather than
 * moving the source card. The clone copies the source card's world position, rotation, scale and
 * data, is highlighted as inspecting, and is handed to this menu's mover when the menu opens.
 * Show(card, slot) also remembers the hand slot, so closing the menu, or showing a card from
 * another slot, plays the deselect animation on it. OnClose sends the clone back to its previous
 * mover, clears its highlight and despawns it. Each successful Show queues a CardInspectedEvent
 * for telemetry.
 */
using DG.Tweening;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Audio.API;
using LANNOLIX.Config;
using LANNOLIX.Coroutines;
using LANNOLIX.Telemetry;
using LANNOLIX.Telemetry.Events;
using UnityEngine;
using UnityEngine.Serialization;

public class BigCardMenu : BattleMenu, ICardInspectionOverlay {
    public Card3D currentCard { get; private set; }
    
    [SerializeField] private CardMover mover;
    [SerializeField] private BigCardOwner owner;
    [Header("Optional References")] 
    [SerializeField] private Transform closeButtonTransform;
    
    // This currently is just used for tutorials. All other hard references from this class can be removed in the future.
    private CardTextOverlayParts textParts;
    
    /// <summary>
    /// Fetched from this GameObject on first access and cached. Unity's bool check makes it fetch
    /// again if the cached component was destroyed.
    /// </summary>
    public CardTextOverlayParts TextParts {
        get {
            if (!textParts) {
                textParts = GetComponent<CardTextOverlayParts>();
            }
            return textParts;
        }
    }

    public CardMover GetMover() {
        return mover;
    }

    /// <summary>
    /// Source card and slot from the last Show(card, slot). They are used to deselect that slot
    /// when a card from another slot replaces it, and on close.
    /// </summary>
    private Card3D selectedCard;
    private Transform lastSlot;

    /// <summary>
    /// Spawns View card objects and sets the card as active, dismissing the previously selected card
    /// </summary>
    /// <param name="card">The card that is wanting to be Inspected</param>
    /// <param name="newLastSlot">The hand slot that is calling this command</param>
    public void Show(Card3D card, Transform newLastSlot) {
        // Deselects only while a clone is showing and the new call comes from a different slot.
        // Showing again from the same slot leaves it selected.
        if (currentCard && lastSlot && lastSlot != newLastSlot) { //relaxed assertion
            AnywhereCoroutine.Instance.StartCoroutine(CardPresetAnimations.DeSelectHandSlot(lastSlot, selectedCard));
        }
        
        selectedCard = card;
        lastSlot = newLastSlot;
        Show(card);
    }

    public bool IsOpen() {
        return isOpen;
    }

    public bool IsShowingCard(Card3D card) {
        // Matches by reference or by entity ID, because the displayed card is a spawned clone,
        // never the caller's own object.
        return isOpen && (currentCard == card || currentCard.cardInfo.entityID == card.cardInfo.entityID);
    }
    
    public void Show(Card3D card) {
        // The tutorial block returns before anything else, so any clone already shown stays on
        // screen.
        if (FTUEMatchManager.Instance.blockInspection) {
            return;
        }
        // The previous clone is despawned so that calling Show while already open leaves only one
        // clone.
        if (currentCard != null) {
            ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(currentCard);
        }
                
        // Send latest card data to debug menu inspector
        MonoSingleton<MatchManager>.instance.debugFocusedCardInfo = card.cardInfo;
        
        currentCard = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCard3D();
        // The clone is detached from any parent first, so applying the source's lossyScale as
        // localScale gives it the same world scale.
        currentCard.positioner.SetParent(null, false);
        var sourceTransform = card.transform;
        currentCard.positioner.SetWorldTransform(sourceTransform.position, sourceTransform.rotation);
        currentCard.positioner.localScale = sourceTransform.lossyScale;
        currentCard.SetOwnership(owner, false, false, false, false, -1);
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);
        
        currentCard.view.suppressSelectionHighlight = true;
        // Data is always set as PlayerID.LOCAL, whoever owns the source card.
        currentCard.SetData(PlayerID.LOCAL, card.entityID, card.cardInfo);

        currentCard.view.AddHighlight(HighlightView.HighlightState.INSPECTING);
        var textParts = currentCard.view.graphic.GetComponent<CardTextOverlayParts>();
        // Detailed text and the high-res illustration are only applied when the clone's graphic
        // has CardTextOverlayParts.
        if (textParts) {
            textParts.SetDetailedText(true);
            AnywhereCoroutine.Instance.StartCoroutine(currentCard.view.graphic.UseHighResIllustration());
        }
        
        Open();
        
        // The event describes the clone, which at this point carries the source card's info and
        // graphic.
        CardInspectedEvent inspectedEvent = new CardInspectedEvent(
            currentCard.cardInfo.cardName,
            currentCard.cardInfo.cardSourceID,
            CardInspectedEvent.FromLocation.BigCardMenu,
            currentCard.view.graphic.meshHolder.GetComponent<MeshRenderer>());

        ManagerSingleton<TelemetryManagerWrapper>.instance.manager.AddToQueue(inspectedEvent);
    }

    protected override void OnOpen(BattleMenu PreviousMenu) {
        gameObject.SetActive(true);
        if (currentCard != null) {
            currentCard.positioner.SetMover(mover);
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardBigCardViewIn);
        }

        base.OnOpen(PreviousMenu);
    }

    public override void OnClose(BattleMenu NextMenu) {
        // While pauseClose is set, the whole close is skipped: the clone stays shown and the menu
        // stays active.
        if (pauseClose) {
            return;
        }

        //Puts card back
        if (lastSlot) {
            // lastSlot is not cleared here, so every later close deselects it again until
            // Show(card, slot) replaces it.
            AnywhereCoroutine.Instance.StartCoroutine(CardPresetAnimations.DeSelectHandSlot(lastSlot, selectedCard));
        }
        if (currentCard) {
            // The clone goes back to its previous mover and its inspection flags are reset before
            // it is despawned.
            currentCard.positioner.GoToPreviousMover(false);
            currentCard.view.suppressSelectionHighlight = false;
            currentCard.view.RemoveHighlight(HighlightView.HighlightState.INSPECTING);
            ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(currentCard);
            currentCard = null;
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardBigCardViewOut);
        }
        gameObject.SetActive(false);
        base.OnClose(NextMenu);
    }

    /// <summary>
    /// Forwarded only while a clone is being shown, and ignored otherwise.
    /// </summary>
    public void PointArrowAtHealth(int state) {
        if (currentCard != null) {
            currentCard.PointArrowAtHealth(state);
        }
    }

    public void FocusCloseButtonElement() {
        if (!closeButtonTransform) {
            return;
        }

        FTUEMatchManager.Instance.SetFocusPosOnUI(closeButtonTransform);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Landscape overlay view: a carousel holds the parent card at index 0 and its attached cards after
/// it, next to an info panel with attacks, abilities and retreat.
/// </summary>
public class StackCardOverlayCustomView_H : StackCardOverlayCustomView, IRefreshableActionDisplay {
    [SerializeField] private CarouselLayout cardCarousel;
    [SerializeField] private RectTransform carouselRegion;
    [SerializeField] private RectTransform infoPanelRegion;
    [SerializeField] private RectTransform carouselRect;
    [SerializeField] private RectTransform daldedorLayout;
    [SerializeField] private RectTransform trainerLayout;

    [SerializeField] private StackCardAttackList attackList;
    [SerializeField] private ICommand cachedActionListCommand;

    [SerializeField] private float popupWidth = 980f;
    [SerializeField] private float parentCardAnimDuration = 0.5f;
    [SerializeField] private bool resetAnimDuration = true;

    private Card3D currentCard;
    private StackCardOverlay primaryOverlay; // The top-level

    public override void SetupWithParentCard(StackCardOverlay parentOverlay, Card3D parentCard) {
        primaryOverlay = parentOverlay;
        currentCard = parentCard;

        var attachedCards = parentCard.GetOwnedCards().ToList();
        // One slot per attached card plus one for the parent, so with 3 attached cards the
        // carousel gets 4 elements.
        var allCarouselElements = cardCarousel.SetElementCount(attachedCards.Count + 1);
        cardCarousel.ResetScrollPosition();

        // Slot 0 is cast directly to PositionCardInRect; a prefab whose first element is another
        // type throws here.
        var parentCardPositioner = (PositionCardInRect) allCarouselElements[0];
        // Overwrite the positioner's moveTime in order to make the parent move smoothly from the hand into the center
        parentCardPositioner.OverrideAnimationDuration(parentCardAnimDuration);
        // The overrides apply only while SetMover starts the parent's move and are reset right
        // after, so other cards placed by this positioner keep its default timing and layers.
        parentCardPositioner.OverrideStartingLayer(11);
        parentCardPositioner.OverrideEndingLayer(12);
        parentCard.positioner.SetMover(parentCardPositioner);
        parentCardPositioner.ResetAnimationDuration();
        parentCardPositioner.ResetStartingLayer();
        parentCardPositioner.ResetEndingLayer();

        // Order important! Send command in StartOverlay, after new card carousel has ben configured.
        cachedActionListCommand = Command.Obtain(
            this,
            currentCard,
            static (self, card) => {
                self.RefreshActionList(card);
            }
        );
        // The command is kept and reused across refreshes, so it is recycled by hand in OnClose
        // instead of after each run.
        cachedActionListCommand.AutoRecycle = false;

        // Button state is read once at setup; status changes made while the overlay is open are
        // not reflected until it is set up again.
        UpdateStatusEffectButton(parentCard.cardInfo);

        // We always start at the first element--set the second element on the right and wrap backwards from there.
        // Start at index 1 because parent card is index 0
        for (var i = 1; i < allCarouselElements.Count; i++) {
            // Elements that are not CardMover are skipped, and those attached cards keep their
            // current mover.
            if (allCarouselElements[i] is CardMover cardMover) {
                // Element i holds attached card i - 1 because element 0 is taken by the parent.
                attachedCards[i - 1].positioner.SetMover(cardMover);
            }
        }

        attackList.SetupActionList(parentCard, OnActionSelect, OnRetreatSelect);
        // With no attack list visible the carousel takes the full width and the trainer layout;
        // otherwise it shrinks by the info panel width and uses the daldedor layout.
        SetRegionAlignment(attackList.IsVisible);
    }

    public override void SetIsMyTurn(Func<bool> isMyTurn) {
        attackList.SetIsMyTurn(isMyTurn);
    }
    
    public override bool HasActionList => true;
    public void RefreshActionUsability() {
        // Unity null check: nothing to refresh before setup or once the card object is destroyed.
        if (currentCard) {
            attackList.RefreshActionList(currentCard);
        }
    }
    public override ICommand GetActionListRefreshCommand() {
        return cachedActionListCommand;
    }
    /// <summary>
    /// Yields every used attack, then every used ability, then the retreat option last.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<IServerActionSender> GetServerActionSenders() {
        foreach(var action in attackList.UsedAttacks) {
            yield return action;
        }
        foreach (var ability in attackList.UsedAbilities) {
            yield return ability;
        }
        yield return attackList.RetreatOption;
    }
    
    private void RefreshActionList(Card3D parentCard) {
        attackList.RefreshActionList(parentCard);
    }

    private void SetRegionAlignment(bool isInfoVisible) {
        // A negative sizeDelta.x shrinks the region by that many units against its anchors,
        // leaving room for the info panel.
        carouselRegion.SetSizeDeltaX(isInfoVisible ? -infoPanelRegion.rect.width : 0f);
        carouselRect.anchoredPosition3D = isInfoVisible ? daldedorLayout.anchoredPosition3D : trainerLayout.anchoredPosition3D;
        carouselRect.sizeDelta =  isInfoVisible ? daldedorLayout.sizeDelta : trainerLayout.sizeDelta;
        carouselRect.rotation = isInfoVisible ? daldedorLayout.rotation : trainerLayout.rotation;
    }

    private void OnActionSelect(Card3D sourceCard, MatchAction action) {
        if (!sourceCard) {
            return; // no card assigned to this action
        }

        // Close all StackCardOverlays and all BigCardMenus in this hierarchy
        primaryOverlay.navigator.CloseAll();

        // The button sound plays only when the card accepts the action.
        if (sourceCard.TryUseAction(action)) {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.defaultButtonAudio);
        }
    }

    private void OnRetreatSelect(Card3D card, MatchAction action) {
        //NOTE: this function is for the Retreat action. It does NOT use the Attack's target selection process.

        var isRetreatAvailable = NetworkMatchController.currentMatchInfo.canRetreat;
        var currentCardPos = currentCard.cardInfo.cardEntity.currentPos;

        // Retreat needs all three: the tapped card is the player's, the inspected card sits on
        // ACTIVE or BENCH, and the match currently allows retreat.
        if (card.cardInfo.isMyCard && currentCardPos is BoardPos.ACTIVE or BoardPos.BENCH && isRetreatAvailable) {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.defaultButtonAudio);
            var retreatedCard = card;
            MatchUserOperations.Retreat();
            primaryOverlay.navigator.CloseAll();
            //after calling the Retreat command, the card is still in HandLocal position,
            // despite the server messaging that they have made the switch. There is no set 
            // timeline for the switch though, so the card will move at a different speed than
            // other cards, and the others will move out when this card is slower to do so. To 
            // circumvent the weird animation timing, we'll explicitly tell the card to go to 
            // CardFocusLocal position. It will be pushed back onto the stack by the other cards
            // that returning to HandLocal if the user draws a card, and then released so that the
            // card sends itself to the new active or bench position yo.
            retreatedCard.positioner.SetMover(MonoSingleton<MatchManager>.instance.board.cardFocusLocal);
        }
    }
    public override void OnOpen(BattleMenu PreviousMenu) {
        
    }

    /// <summary>
    /// Clearing slots and the action list here lets the next SetupWithParentCard begin from an
    /// empty carousel.
    /// </summary>
    public override void OnClose(BattleMenu NextMenu) {
        cardCarousel.ClearAllSlots();
        attackList.CleanupActionList();

        // if we had a action list refresh command, clean it up.
        if (cachedActionListCommand != null) {
            cachedActionListCommand.Recycle();
            cachedActionListCommand = null;
        }
    }

    public override void OnLeave(BattleMenu NextMenu) {
        
    }

    public override void OnReturn(BattleMenu PreviousMenu) {
        
    }

    public override void OnStatusPanelOpen() {
        
    }

    public override void OnStatusPanelClose() {
        
    }

    [SerializeField] private Button statusEffectButton;
    [SerializeField] private Image buffUpIcon;
    [SerializeField] private Image buffDownIcon;
    public void ShowStatusEffectsWindow() {
        //Open status effects modal drawer giving status effects info.
        var modalBuilder = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation);

        var positiveStatuses = currentCard.cardInfo.posStatusEffects;
        var negativeStatuses = currentCard.cardInfo.negsStatusEffects;
        var positiveList = EffectDescriptionGenerator.GetEntriesForEffects(true, positiveStatuses, currentCard.cardInfo.isPlayer1, false, true);
        var negativeList = EffectDescriptionGenerator.GetEntriesForEffects(false, negativeStatuses, currentCard.cardInfo.isPlayer1, false, true);
        var dataBuilder = new ModalPopupSetupData(
            "status_effects",
            null,
            new List<BottomButtonSetup> {
                new BottomButtonSetup(true, "global_close", true, null, null)
            },
            new AuxiliaryButtonSetup(false, null, null, null),
            ModalElementContainer.BlockerState.CLOSE,
            popupWidth,
            Vector2.zero,
            ModalPopupSetupData.PositionMode.ANCHORED_POS,
            null,
            null,
            false
        );
        var options = new List<ModalDrawerOption.ModalOptionSetupData> {
            new StatusEffectScreenModalOption.StatusEffectScreenSetupData(positiveList, negativeList)
        };
        modalBuilder.SetupModalDrawer(dataBuilder, options);
    }

    private void UpdateStatusEffectButton(CardInfo info) {
        var statusEffectCount = info.posStatusEffects.Count;
        var negativeEffectCount = info.negsStatusEffects.Count;

        // Shown for every non-trainer card and for trainer cards of TOOL format; hidden for other
        // trainers.
        statusEffectButton.gameObject.SetActive(!info.isTrainer || info.cardFormat == CardFormat.TOOL);
        
        // No effects of either kind: the button stays visible but is disabled, and both arrows are
        // hidden.
        if (statusEffectCount == 0 && negativeEffectCount == 0) {
            statusEffectButton.interactable = false;
            buffUpIcon.color = Color.clear;
            buffDownIcon.color = Color.clear;
            return;
        }

        statusEffectButton.interactable = true;
        // Each arrow shows independently, so a card with only negative effects shows just the down
        // arrow.
        buffUpIcon.color = statusEffectCount > 0 ? Color.white : Color.clear;
        buffDownIcon.color = negativeEffectCount > 0 ? Color.white : Color.clear;
    }

    public void PointArrowAtWeakResistOrRetreat(int state) {
        attackList.PointArrowAtWeakResistOrRetreat(state);
    }
}

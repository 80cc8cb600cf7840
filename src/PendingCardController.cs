/*
 * Holds trainer-style cards while they are being used. Damage cards and stadiums are refused.
 * Other cards are accepted only if they are usable as trainers and have at least one active usable
 * action. Gained cards are tracked in ownedCards through the registry hooks. A real drop of the
 * local player's own card locks the hand and sends UseCard with the card's first action. Gaining
 * plays a sound chosen by archetype or owner, with the opponent's sound one second late, and then
 * trainer board effects. Tapping a card opens the big card menu unless an inspection overlay is
 * the current menu.
 */
using System.Collections;
using System.Collections.Generic;
using _Rainier.Scripts.Decorators;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;

public class PendingCardController : PlayerCardOwner {
    [SerializeField, RequiredDecorator("Required to show cards in stack overlay")]
    private StackCardOverlay stackOverlay;

    [SerializeField, RequiredDecorator("Required to show cards in big card menu")]
    private BigCardMenu cardMenu;

    /// <summary>
    /// Returned as is by GetOwnedCards, so callers see live contents.
    /// </summary>
    private List<Card3D> ownedCards = new List<Card3D>();

    /// <summary>
    /// These two archetypes play a special sound in place of the usual trainer sound.
    /// </summary>
    private static readonly int profCardArchetypeID = 843656668;
    private static readonly int marnieCardArchetypeID = -1605266058;
    
    
    public override bool CanGainCard(Card3D card) {
        if (card.IsDamage) {
            return false;
        }

        return !card.isStadium &&
               card.cardInfo.activeUsableActions.Count > 0 &&
               card.isUsableAsTrainer;
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop) {
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);
        ownedCards.Add(data.card);
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data) {
        base.RemoveCardFromLocalRegistry(data);
        ownedCards.Remove(data.card);
    }

    public override IEnumerable<Card3D> GetOwnedCards() {
        return ownedCards;
    }

    //Player Trainer hit the pending card spot.  Play the sound immediately as the trainer hits.
    //Opponent Trainer this is delayed by 1 second after they hit the pending card spot - receiving player networking info asynchronously.
    private IEnumerator PlayOpponentTrainerToBoardSFX() {
        yield return new WaitForSeconds(1.0f);
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.trainerToBoard);
    }

    protected override void PlayCardGainedFX(OwnerData data, bool gainedFromDrop) {
        //Sound
        if (data.card.isTrainer || data.card.isStadium) {
            if (data.card.cardDataRow.ArchetypeID == profCardArchetypeID || data.card.cardDataRow.ArchetypeID == marnieCardArchetypeID) {
                // The archetype check comes before the owner checks, so either archetype plays
                // this sound for both players.
                MatchAudioCollection.instance.Play(MatchAudioCollection.instance.marneSpecial);
            } else if (data.card.playerID == PlayerID.LOCAL) {
                MatchAudioCollection.instance.Play(MatchAudioCollection.instance.trainerToBoard);
            } else if (data.card.playerID == PlayerID.OPPONENT) {
                // Started on MatchManager rather than on this component.
                MatchManager.instance.StartCoroutine(PlayOpponentTrainerToBoardSFX());
            }
        }
        base.PlayCardGainedFX(data, gainedFromDrop);
        // Uses this controller's playerID, not the card's.
        FXManager.instance.ProcessBoardEffects(CustomBoardFXType.Trainer, playerID == PlayerID.LOCAL);
    
    }

    protected override void ModifyGainedCard3D(Card3D card) {
        base.ModifyGainedCard3D(card);

        // Entity IDs starting with "PRIVATE" get order 0; all others get order 1 and sort above
        // them.
        card.positioner.SetCardOrder(
            card.entityID.StartsWith("PRIVATE") ? 0 : 1);
    }

    protected override bool ShouldSendNetworkOperationOnReceiveDrop(OwnerData data) {
        CardInfo info = CardInfo.Get(data.card.entityID);
        // Sends only for a real drop, not an animation, of a card the local player owns onto the
        // local controller, when the card has at least one usable action.
        return !data.onlyAnimate && info != null && info.isMyCard &&
               playerID == PlayerID.LOCAL &&
               data.card.cardInfo.activeUsableActions.Count > 0;
    }

    protected override void SendNetworkOperationForGain(OwnerData data) {
        // Index 0 is safe only because ShouldSendNetworkOperationOnReceiveDrop requires a
        // non-empty activeUsableActions; the hand is locked before the operation is sent.
        MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).hand.LockHand();
        MatchUserOperations.UseCard(data.card.entityID, data.card.cardInfo.activeUsableActions[0].actionGuid, "");
    }

    protected override bool CanShowShallowInspection(Card3D tappedCard) {
        // Taps do nothing while any card inspection overlay is the current menu.
        return !MatchManager.instance.MenuNavigation.IsCurrentMenuOfType<ICardInspectionOverlay>();
    }

    protected override void ShowShallowInspection(Card3D tappedCard) {
        base.ShowShallowInspection(tappedCard);
        cardMenu.Show(tappedCard);
    }
}

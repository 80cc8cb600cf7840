/*
 * Runs the opponent's active slot, which reports itself hidden until Reveal or
 * ForceRevealOpponentActive sets isRevealedToLocalPlayer. Gained cards keep their interactions
 * disabled. Reveal speeds up the music and schedules its reset, runs board effects, sets an FX
 * flag five seconds later, has the slot mover reveal the card, shows full health and plays a
 * reveal sound. Gain audio depends on whether the card came from the bench or the hand.
 */
using System.Collections;
using UnityEngine;

public class OpponentActiveController : BaseActiveController {
    private bool isRevealedToLocalPlayer = false;

    public override bool IsActiveSpotRevealed() {
        return isRevealedToLocalPlayer;
    }

    protected override bool ShouldEnableCardInteractionsOnGain() {
        return false;
    }

    protected override bool ShouldIgnoreHover(Card3D hoverCard) {
        // Hovering an opponent's card (such as in their hand or on the bench) may mean that their active daldedor is about to be revealed, so we can't ignore hovers just yet.
        if (hoverCard.cardInfo != null
            && (hoverCard.cardInfo.isMyCard || MatchManager.instance.currentState != MatchManager.MatchState.Setup)
            && !hoverCard.positioner.isAnimating
            && !hoverCard.AreAttachmentsBusy()) {
            // A hover counts only if the card has info, belongs to the local player or the match
            // is past Setup, isn't animating and has idle attachments.
            return false;
        }

        return true;
    }

    protected override bool IsActiveDaldedorEligibleForDeepInspection(Card3D card, bool isAltPress) {
        if (IsStackOverlayOpen()) {
            return false;
        }

        return true;
    }

    IEnumerator IE_DelayHexTurnFlagFlip() {
        yield return new WaitForSeconds(5f);
        // Set five seconds after the reveal, not at the moment of the reveal.
        FXManager.instance._hasOpponentFirstTurnPlayed = true;
    }

    public override void Reveal(Card3D card) {
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFaster);
        StartCoroutine(GlobalAudioCollection.instance.ResetMusicStateAfterDelay(
            GlobalAudioCollection.instance.MUSIC_DELAY_OpponentRevealActive));
        base.Reveal(card);

        FXManager.instance.ProcessBoardEffects(card, false);
        StartCoroutine(IE_DelayHexTurnFlagFlip());

        isRevealedToLocalPlayer = true;
        ((OpponentActiveCardMover) baseSlotMover).Reveal(card.positioner);

        card.health.ShowMaxHealth();
        
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardReveal);
    }

    protected override void InitiatePlayerSpecificCardGainAudio(Card3D gainedCard) {
        if (gainedCard.previousOwner is BenchController) {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.opponentPlacingActive);
        } else if (gainedCard.previousOwner is HandController && GlobalAudioCollection.instance.playerPlayedFirstActive == true) {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFaster);
            StartCoroutine(GlobalAudioCollection.instance.ResetMusicStateAfterDelay(GlobalAudioCollection.instance.MUSIC_DELAY_OpponentPlayActiveFromHand));
        }
    }

    /// <summary>
    /// Sets only the flag, with none of the music, effects, mover reveal or health display that
    /// Reveal runs.
    /// </summary>
    public void ForceRevealOpponentActive() {
        isRevealedToLocalPlayer = true;
    }
}

/*
 * Configures one player's active slot. The slot always counts as revealed. It accepts a single
 * non-damage card flagged isDaldedor, and it sends a place-card operation when the local player
 * drops a card on it outside a requested drop. Gaining a card adds first-placement bookkeeping and
 * music changes that depend on where the card came from. Taps add the attack overlay to action
 * selection and route alt presses or an open board inspection to deep inspection.
 */
using UnityEngine;
using UnityEngine.Serialization;
using _Rainier.Scripts.Decorators;
using static MatchLogic.BoardPos;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;

public class ActiveController : BaseActiveController
{
    [FormerlySerializedAs("focusMenu")]
    [SerializeField, RequiredDecorator("Required to show cards in attack overlay")]
    AttackOverlay attackOverlay;

    /// <summary>
    /// Because this always returns true, the base class never turns off max-health display, board
    /// FX, shallow inspection or menu sending for this slot.
    /// </summary>
    public override bool IsActiveSpotRevealed()
    {
        return true;
    }

    protected override bool ShouldEnableCardInteractionsOnGain()
    {
        return true;
    }

    /// <summary>
    /// The base check also requires the card info to list the ACTIVE position of the card's own
    /// player. The cheaper flag checks come first, so the lookup is skipped when they fail.
    /// </summary>
    public override bool CanGainCard(Card3D card)
    {
        // Rejects damage and non-Daldedor cards, and refuses a second card while the slot is
        // filled.
        return !card.IsDamage && card.isDaldedor && !IsSlotFilled && base.CanGainCard(card);
    }
    /// <summary>
    /// A drop made while a drop request is pending produces no network operation and is left to the
    /// listener path in HandleGainByDrop. The opponent's slot never sends one.
    /// </summary>
    protected override bool ShouldSendNetworkOperationOnReceiveDrop(OwnerData data)
    {
        return !AwaitingDrop && playerID == PlayerID.LOCAL;
    }

    protected override MatchLogic.BoardPos GetBoardPosForSentPlaceCardOp(Card3D droppedCard)
    {
        return Board.GetBoardPos(PlayerPos.ACTIVE, playerID);
    }
    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop)
    {
        base.ProcessCardGainedResult(data, gainedFromDrop);

        // Only a gain that finds the match flag still false gets here. The flag is set before the
        // coroutine is scheduled, so later gains skip the block, and the callback sets the FX flag
        // five seconds afterwards.
        if (MonoSingleton<MatchManager>.instance._firstDaldedorPlaced == false)
        {
            MonoSingleton<MatchManager>.instance._firstDaldedorPlaced = true;

            AnywhereCoroutine.Instance.YieldForSeconds(5)
            .ThenExecute(
                Command.Obtain(() => {
                    ManagerSingleton<FXManager>.instance._hasPlayerFirstTurnPlayed = true; // since 1 of the issues we found is that the fx manager was playing special effects for the active placed at match start, we make sure the first turn is over when we play the first active
                })
            );
        }
    }

    protected override void InitiatePlayerSpecificCardGainAudio(Card3D gainedCard)
    {
        ICardOwner previousOwner = gainedCard.previousOwner;

        // A card arriving from the bench switches to the fastest battle music and starts the
        // collection's reset coroutine on this component with the bench delay. A card from hand
        // changes music only the first time, and it also sets normal battle as the match's initial
        // music state.
        if (previousOwner is BenchController)
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFastest);
            StartCoroutine(GlobalAudioCollection.instance.ResetMusicStateAfterDelay(GlobalAudioCollection.instance.MUSIC_DELAY_PlayActiveFromBench));
        }
        else if (previousOwner is HandController)
        {
            if (!GlobalAudioCollection.instance.playerPlayedFirstActive)
            {
                GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleNormal);

                GlobalAudioCollection.instance.playerPlayedFirstActive = true;

                GlobalAudioCollection.instance.initialMatchMusicState = GlobalAudioCollection.MusicState.BattleNormal;
            }
        }
    }

    protected override void CloseCoveringOverlaysAfterCardLoss(OwnerData data, bool droppingCard, bool reveal)
    {
        base.CloseCoveringOverlaysAfterCardLoss(data, droppingCard, reveal);
        // After the base closing, all attack overlay menus close unless the current one has a
        // temporary card owner. OnLoseOwnership skips this hook entirely while a menu that stays
        // open through card motion is in history.
        if (attackOverlay.navigator.IsAnyMenuOpen() && !attackOverlay.navigator.CurrentMenu.MenuHasTemporaryCardOwner)
        {
            attackOverlay.navigator.CloseAll();
        }
    }

    protected override bool ShouldIgnoreTap(Card3D tappedCard, bool isAltPress)
    {
        // Taps are dropped while the card is still animating or its attachments are busy, so no
        // menu opens on a card in motion.
        return tappedCard.positioner.isAnimating || tappedCard.AreAttachmentsBusy();
    }

    protected override bool IsActiveDaldedorEligibleForDeepInspection(Card3D card, bool isAltPress)
    {
        // OnCardTapped also requires the card to be sendable to a menu before deep inspection is
        // shown.
        return isAltPress || IsBoardInspectionOpen();
    }

    protected override void ShowActionSelection(Card3D tappedCard)
    {
        base.ShowActionSelection(tappedCard);
        // The base call resolves to the empty default in PlayerCardOwner, so this call is the
        // visible effect.
        attackOverlay.Show(tappedCard);
    }

    protected override bool CanShowActionSelection(Card3D tappedCard)
    {
        return true;
    }
}

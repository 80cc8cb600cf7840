/*
 * Owns one player's single stadium slot. It accepts a non-damage stadium card only on this
 * client's turn, remembers it as stadiumInSlot, and reports it as its only owned card. Taps open
 * the attack overlay when the card has usable actions, or the stack overlay for inspection, and
 * board effects play on gain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using _Rainier.Scripts.Decorators;

public class StadiumController : PlayerCardOwner
{
    [SerializeField]
    [RequiredDecorator("Required to show cards in attack overlay")]
    private AttackOverlay focusMenu;

    [SerializeField]
    [RequiredDecorator("Required to show cards in stack overlay")]
    private StackCardOverlay stackMenu;

    private Card3D stadiumInSlot;

    public override bool IsPersistentOwner { get { return true; } }

    public override bool CanGainCard(Card3D card)
    {
        // IsMyTurn is checked regardless of which player this controller belongs to.
        return !card.IsDamage && card.isStadium && MonoSingleton<MatchManager>.instance.IsMyTurn;
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        // The base registry is not called; a new stadium replaces the reference, and removal
        // clears it only if it is still the same card.
        stadiumInSlot = data.card;
    }

    protected override void PlayCardGainedFX(OwnerData gainedCard, bool gainedFromDrop)
    {
        base.PlayCardGainedFX(gainedCard, gainedFromDrop);
        // Exceptions from the board effects are swallowed so a failed effect does not interrupt
        // the gain.
        try
        {
            //Play FX on the Stadium Board Pos:
            ManagerSingleton<FXManager>.instance.ProcessBoardEffects(CustomBoardFXType.Stadium, playerID == PlayerID.LOCAL);
        }
        catch (Exception) { }
    }

    protected override bool ShouldSendNetworkOperationOnReceiveDrop(OwnerData data)
    {
        // The place-card operation is sent only when the card info marks the card as this
        // client's.
        return RainierClientSDK.CardInfo.Get(data.card.entityID).isMyCard;
    }

    protected override MatchLogic.BoardPos GetBoardPosForSentPlaceCardOp(Card3D droppedCard)
    {
        return MatchLogic.BoardPos.Stadium;
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        base.RemoveCardFromLocalRegistry(data);
        if (stadiumInSlot == data.card)
        {
            stadiumInSlot = null;
        }
    }

    protected override void  CloseCoveringOverlaysAfterCardLoss(OwnerData data, bool droppingCard, bool reveal)
    {
        base.CloseCoveringOverlaysAfterCardLoss(data, droppingCard, reveal);
        // Close the Stadium Overlay if it's opened from the Opponent Stadium
        if (focusMenu.navigator.IsAnyMenuOpen() && !focusMenu.navigator.CurrentMenu.MenuHasTemporaryCardOwner)
        {
            focusMenu.navigator.CloseAll();
        }
    }

    protected override bool CanShowActionSelection(Card3D tappedCard)
    {
        // Action selection needs a closed attack overlay and at least one usable action.
        return !focusMenu.isOpen && tappedCard.cardInfo.activeUsableActions.Count > 0;
    }

    protected override void ShowActionSelection(Card3D tappedCard)
    {
        focusMenu.Show(tappedCard, null, true);
    }

    protected override bool CanShowDeepInspection(Card3D tappedCard, bool isAltPress)
    {
        return !stackMenu.isOpen;
    }

    protected override void ShowDeepInspection(Card3D tappedCard)
    {
        stackMenu.Show(tappedCard);
    }

    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // Base press handling is not called; only the mover gets the press signal, and release
        // works the same way.
        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger trigger)
        {
            trigger.CardPressed(card);
        }
    }

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
    {
        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger trigger)
        {
            trigger.CardReleased(card);
        }
    }

    public override IEnumerable<Card3D> GetOwnedCards()
    {
        // Yields nothing when no stadium is held, otherwise just that card.
        if (!stadiumInSlot) { yield break; }
        yield return stadiumInSlot;
    }
}

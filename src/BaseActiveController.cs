/*
 * Holds at most one card as the player's active card and fills in the gain, loss and tap hooks
 * that PlayerCardOwner calls in a fixed order. On gain, any different previous card is handed to
 * the match manager's temporary owner and the new card is recorded. The subclass then decides
 * whether interactions and max health are switched on, and audio and board effects play. On loss,
 * the reference is cleared and max health is hidden. Subclasses decide whether the spot is
 * revealed, which gates menus, shallow inspection and board FX, and when stack-overlay deep
 * inspection applies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using _Rainier.Scripts.Decorators;

public abstract class BaseActiveController : PlayerCardOwner
{
    [SerializeField, RequiredDecorator("Required to show cards in stack overlay")]
    StackCardOverlay stackCardOverlay;
    [SerializeField, RequiredDecorator("Required to show cards in big card menu")]
    BigCardMenu bigCardMenu;

    public abstract bool IsActiveSpotRevealed();
    protected abstract bool ShouldEnableCardInteractionsOnGain();

    protected abstract void InitiatePlayerSpecificCardGainAudio(Card3D gainedCard);

    public bool IsSlotFilled => ActiveCard != null;

    public override bool IsPersistentOwner => true;

    public Card3D ActiveCard { get; private set; }

    /// <summary>
    /// This uses Unity object truthiness, so a destroyed card yields an empty sequence just as null
    /// does; otherwise the sequence holds exactly one card.
    /// </summary>
    public sealed override IEnumerable<Card3D> GetOwnedCards()
    {
        if (ActiveCard == false)
        {
            yield break;
        }
        else
        {
            yield return ActiveCard;
        }
    }

    protected sealed override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        // The old card must be handed to the temporary owner before ActiveCard is overwritten,
        // because afterwards it is no longer reachable from here. Regaining the same card skips
        // the hand-off.
        if (ActiveCard != null && data.card != ActiveCard)
        {
            ActiveCard.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner);
        }

        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);

        ActiveCard = data.card;
    }

    /// <summary>
    /// Removes the current base to slot references
    /// </summary>
    /// <param name="data"></param>
    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        base.RemoveCardFromLocalRegistry(data);

        // Losing any card other than the current active one leaves ActiveCard untouched.
        if (data.card == ActiveCard)
        {
            ActiveCard = null;
        }
    }

    /// <summary>
    /// Set the visual state to be highlighting this card owner as a drop target
    /// </summary>
    /// <param name="isHovering"></param>
    public sealed override void SetHoverHighlight(bool isHovering)
    {
        // Drives the receiving region's animator instead of setting a HighlightView state. When
        // that highlight has no animator, hovering shows nothing.
        if (_receivingRegionHighlight.HighlightAnim != null)
        {
            _receivingRegionHighlight.HighlightAnim.SetBool("isHovering", isHovering);
        }
    }

    protected sealed override void ModifyGainedCard3D(Card3D card)
    {
        base.ModifyGainedCard3D(card);

        if (ShouldEnableCardInteractionsOnGain())
        {
            card.interactions.enabled = true;
        }

        // Interactions are enabled before this check, so a hidden spot still gets them. Max health
        // shows only on revealed spots, but ModifyRemovedCard3D hides it on every loss.
        if (IsActiveSpotRevealed() == false)
        {
            return;
        }

        card.health.ShowMaxHealth();
    }

    protected sealed override void ModifyRemovedCard3D(OwnerData data)
    {
        base.ModifyRemovedCard3D(data);
        data.card.health.HideMaxHealth();
    }

    protected sealed override void PlayCardGainedFX(OwnerData data, bool gainedFromDrop)
    {
        // Subclass audio runs before the base FX. Board effects are skipped for hidden spots and
        // for cards arriving from TinyBoard, and they are marked local when this slot belongs to
        // the local player.
        InitiatePlayerSpecificCardGainAudio(data.card);

        base.PlayCardGainedFX(data, gainedFromDrop);

        if (ShouldPlayBoardFxOnCardGain(data.card))
        {
            ManagerSingleton<FXManager>.instance.ProcessBoardEffects(data.card, playerID == PlayerID.LOCAL);
        }
    }

    private bool ShouldPlayBoardFxOnCardGain(Card3D gainedCard)
    {
        return IsActiveSpotRevealed() && gainedCard.previousOwner is not TinyBoard;
    }

    #region Player Input

    public sealed override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // Press and release are forwarded only to a mover implementing the animation trigger
        // interface. Neither method starts any drag handling here.
        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger animationTrigger)
        {
            animationTrigger.CardPressed(card);
        }
    }

    public sealed override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
    {
        if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger animationTrigger)
        {
            animationTrigger.CardReleased(card);
        }
    }

    #region Tap Responses

    protected override bool CanCardBeSentToMenu(Card3D card)
    {
        // A hidden spot never sends cards to menus, which in OnCardTapped also rules out action
        // selection and deep inspection.
        return IsActiveSpotRevealed() && base.CanCardBeSentToMenu(card);
    }

    private MoverType GetPendingSlotMoverTypeForPlayer()
    {
        // Reads the mover type of the board's card focus for this slot's player.
        return MonoSingleton<MatchManager>.instance.board.GetCardFocus(this.playerID).Type;
    }

    protected sealed override bool CanShowShallowInspection(Card3D tappedCard)
    {
        // The big card menu opens only on a revealed spot, only when it is not already open, and
        // only when the card's current mover has the same type as this player's focus mover.
        return IsActiveSpotRevealed()
            && !bigCardMenu.isOpen
            && tappedCard.positioner.CurrentMover != null
            && tappedCard.positioner.CurrentMover.Type == GetPendingSlotMoverTypeForPlayer();
    }
    protected sealed override void ShowShallowInspection(Card3D tappedCard)
    {
        bigCardMenu.Show(tappedCard);
    }

    protected sealed override bool CanShowDeepInspection(Card3D card, bool isAltPress)
    {
        return IsActiveDaldedorEligibleForDeepInspection(card, isAltPress);
    }

    protected sealed override void ShowDeepInspection(Card3D tappedCard)
    {
        stackCardOverlay.Show(tappedCard);
    }

    protected bool IsStackOverlayOpen()
    {
        return stackCardOverlay.isOpen;
    }
    protected abstract bool IsActiveDaldedorEligibleForDeepInspection(Card3D card, bool isAltPress);
    #endregion

    #endregion
}

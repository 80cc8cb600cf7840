/*
 * Plays the client-side presentation of a card performing an action. When the card is to be
 * lifted, RunOperation hides the sidebar, may show the action name in a banner, hands the card to
 * the board's focus mover and waits each frame until a queued animation event clears
 * sourceCardInMotion. It then idles for a configured pause. When the card is not lifted, it
 * returns the card to its owner and restores the sidebar. Every exit that has found a card clears
 * its in-operation flag and marks the operation as completed normally.
 */
using DG.Tweening;
using MatchLogic;

using System.Collections;
using UnityEngine;

public class CardActionOperation: MatchOperation
{
    private readonly string cardID = "";
    private CardDatabase.DataAccess.CardActionDataRow action = null;
    private RainierClientSDK.CardInfo actionCard;
    /// <summary>
    /// Chooses between the two paths: true runs the focus animation, false returns the card to its
    /// owner.
    /// </summary>
    private readonly bool _liftCard;
    /// <summary>
    /// Index and position used only to locate the card through GetCard; the defaults of -1 and
    /// UNSPECIFIED are passed on as given.
    /// </summary>
    private readonly int cardFromIndex;
    private readonly BoardPos cardFromPos;
    /// <summary>
    /// Set true just before the focus move is queued and cleared by MarkCardMotionComplete;
    /// RunOperation polls it once per frame, so the wait ends only when that queued event fires.
    /// </summary>
    private bool sourceCardInMotion;

    private bool ActionIsntVUnionFusion(CardDatabase.DataAccess.CardActionDataRow action) => action != null && !action.Name.Equals(AttackOverlay.VUnionFormationActionName);
    private bool ActionIsntTrainer(RainierClientSDK.CardInfo actionCard) => actionCard != null && !actionCard.isTrainer;
    private bool ActionIsStadium(RainierClientSDK.CardInfo cardInfo) => cardInfo.cardFormat == (CardFormat)CardFormat.Stadium;
    /// <summary>
    /// With no action, the first clause is false, so only a Stadium card is focused; a Trainer card
    /// that is also a Stadium still qualifies through the second clause.
    /// </summary>
    private bool ShouldFocusCardOnActionStart() => (ActionIsntVUnionFusion(action) && ActionIsntTrainer(actionCard)) || ActionIsStadium(actionCard);
    /// <summary>
    /// Seconds the action-name banner stays up before it is closed.
    /// </summary>
    float messageIntroDuration_s = 1.0f;

    private OwnerTapSuppressor clickSuppressor = new OwnerTapSuppressor();
    /// <summary>
    ///  If !liftCard, does not lift card before completion (used for game loads where ongoing duels begin and the card is already under attack.)
    /// </summary>
    public CardActionOperation(MatchOperationResult operation, bool liftCard, string cardID, BoardPos cardFromPos = BoardPos.UNSPECIFIED, int cardFromIndex = -1, CardDatabase.DataAccess.CardActionDataRow action = null) : base(operation)
    {
        this.cardFromIndex = cardFromIndex;
        this.cardFromPos = cardFromPos;
        this.action = action;
        this.cardID = cardID;
        this._liftCard = liftCard;
        this.actionCard = RainierClientSDK.CardInfo.Get(this.cardID);
    }


    protected override IEnumerator RunOperation()
    {
        // A card that is not lifted and is no longer registered has nothing to animate, so only
        // the sidebar is restored for the player's own or Stadium cards.
        if (!_liftCard && !MatchManager.instance.IsCardRegistered(cardID))
        {
            var actionSourceCardInfo = RainierClientSDK.CardInfo.Get(cardID);
            if (actionSourceCardInfo != null && ShouldShowSidebarOnCardActionComplete(actionSourceCardInfo))
            {
                MatchManager.instance.MatchInfoSidebar.SetVisibility(true, false);
            }
            operationCompletedNormally = true;
            yield break;
        }

        Card3D movingCard = MatchManager.instance.GetCard(cardID, cardFromPos, cardFromIndex, true);
        // Marks the card as busy; each later exit that has a card clears the flag again.
        if (movingCard) movingCard.SetInOperation(true);

        if (!movingCard)
        {
            operationCompletedNormally = true;
            yield break;
        }

        if (_liftCard)
        {
            if (ShouldShowSidebarOnCardActionComplete(movingCard.cardInfo))
            {
                MatchManager.instance.MatchInfoSidebar.SetVisibility(false, false);
            }

            // A card out of play with no action finishes at once; the sidebar stays hidden if it
            // was hidden above.
            if (MatchUtils.IsOutOfPlay(movingCard.cardInfo.currentPos) && action == null) //point at the card in hand, no card is going to fly in front of board
            {
                movingCard.SetInOperation(false);
                operationCompletedNormally = true;
                yield break;
            }

            // If not action card (possibly viable for other card types in the future) don't go through card focus
            if (!ShouldFocusCardOnActionStart())
            {
                // This exit releases the card; the sidebar stays hidden if it was hidden above,
                // as on the focus path.
                movingCard.SetInOperation(false);
                operationCompletedNormally = true;
                yield break;
            }

            // Menus are closed only when the card is away from its owner slot, followed by a
            // configured pause so they can close before the card moves.
            if (!movingCard.IsInOwnerSlot())
            {
                MatchManager.instance.MenuNavigation.CloseAll();
                yield return new WaitForSeconds(MatchManager.instance.paths.actionOp_menuClosureYieldTime);
            }

            if (action != null)
            {
                // The banner is shown only for isDaldedor or Stadium cards. It falls back to the
                // localized card name when the action has no name.
                if (movingCard.isDaldedor || ActionIsStadium(actionCard))
                {
                    if (string.IsNullOrEmpty(action.Name))
                    {
                        MatchManager.instance.MessageBarScreenSpace.Setup(" " + movingCard.cardDataRow.LocalizedCardName);
                    }
                    else
                    {
                        MatchManager.instance.MessageBarScreenSpace.Setup(" " + action.Name);
                    }
  
                    yield return new WaitForSeconds(messageIntroDuration_s);
                    MatchManager.instance.MessageBarScreenSpace.Close();
                }
            }

            // Set before the completion event is queued so that the callback's false cannot be
            // overwritten by a later true.
            sourceCardInMotion = true;
            // Any detach is queued before the mover changes; the owner's layout is refreshed only
            // after the card has its new mover.
            Card3D attachCardOwner = QueueDetachIfEnergyOrTool(movingCard);

            CardMover mover = MatchManager.instance.board.GetCardFocus(GetInitiatingPlayer(PlayerID.LOCAL));
            // The queue runs in order: suppress owner taps, move to focus, clear the tap override,
            // then signal completion. triggerOnCancel makes each event fire even if the animation
            // is cancelled, so the wait loop below still ends.
            movingCard.positioner.QueueAnimation(
                new CardAnimEventTrigger(
                    new CardAnimEventTrigger.CardAnimEvent(clickSuppressor.SuppressOwnerTapBehavior), triggerOnCancel: true));
            movingCard.positioner.SetMover(mover);
            movingCard.positioner.QueueAnimation(
                new CardAnimEventTrigger(
                    new CardAnimEventTrigger.CardAnimEvent(clickSuppressor.ClearCardTapOverride), triggerOnCancel: true));
            movingCard.positioner.QueueAnimation(
                new CardAnimEventTrigger(
                    new CardAnimEventTrigger.CardAnimEvent(MarkCardMotionComplete), triggerOnCancel: true));

            if (attachCardOwner)
            {
                attachCardOwner.ForceRefreshAttachmentLayouts();
            }

            while (sourceCardInMotion)
            {
                yield return null;
            }

            // Falls back to 0.25 seconds of idle time when no paths config is set.
            float pendingDuration = MatchManager.instance.paths != null
                ? MatchManager.instance.paths.cardActionPendingIdleDuration
                : 0.25f;
            yield return new WaitForSeconds(pendingDuration);
        }
        else
        {
            // The card is registered but not lifted; it is sent back only if its current mover is
            // not already its real owner's root mover.
            if (!movingCard.positioner.CurrentMover.IsRootMoverForRealOwner)
            {
                movingCard.ReturnToOwner();
            }

            if (movingCard.owner is Card3D movingCardOwner)
            {
                movingCardOwner.ForceRefreshAttachmentLayouts();
            }

            if (ShouldShowSidebarOnCardActionComplete(movingCard.cardInfo))
            {
                MatchManager.instance.MatchInfoSidebar.SetVisibility(true, false);
            }
        }

        movingCard.SetInOperation(false);
        operationCompletedNormally = true;
    }

    /// <summary>
    /// Animation callback that releases the wait loop in RunOperation; the positioner argument is
    /// ignored.
    /// </summary>
    private void MarkCardMotionComplete(CardPositioner unused) => sourceCardInMotion = false;

    /// <summary>
    /// Returns the owning card only for an energy or tool card that is currently held by a
    /// Card3DAttachmentController. It queues the detach on that owner; any other card yields null
    /// and no detach.
    /// </summary>
    private Card3D QueueDetachIfEnergyOrTool(Card3D actionSourceCard)
    {
        if (actionSourceCard.cardInfo == null || (!actionSourceCard.isEnergy && !actionSourceCard.isTool))
        {
            return null; // This action does not involve a tool or energy.
        }

        if (actionSourceCard.owner is Card3D cardOwner && actionSourceCard.positioner.CurrentMover is Card3DAttachmentController attachmentMover)
        {
            cardOwner.view.attachments.QueueDetachSequence(actionSourceCard);
            return cardOwner; // This object already has a Card3DAttachmentController that has prepared for detach and needs to refresh its layout.
        }
        return null;
    }

    /// <summary>
    /// The sidebar is restored for the local player's cards and for every Stadium card.
    /// </summary>
    private static bool ShouldShowSidebarOnCardActionComplete(RainierClientSDK.CardInfo actionSourceCardInfo)
    {
        return actionSourceCardInfo.isMyCard
            || actionSourceCardInfo.cardFormat == (CardFormat)CardFormat.Stadium;
    }
}

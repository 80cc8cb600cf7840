/*
 * Abstract base for movers that hold cards in a UI rect, adding press, release and
 * invalid-selection feedback. The feedback animates the rect of the mover that currently holds the
 * card, which may differ from this one. It runs as coroutines whose handles also act as busy
 * flags, which completion callbacks clear. Snapping a card into place reparents it under this rect
 * and then applies the subclass's final animation.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class CardRectTransformMover : CardMover, ICardInteractionAnimationTrigger
{
    /// <summary>
    /// Stays false until MyRect has been read once, because the rect is cached lazily.
    /// </summary>
    public bool IsRectAssigned { get { return myRect != null; } }

    private RectTransform myRect;

    public RectTransform MyRect
    {
        get { return myRect ?? (myRect = transform as RectTransform); }
    }

    #region Input
    private Coroutine cardShakeAnimCoroutine;
    private Coroutine cardPressAnimCoroutine;

    private bool isPressed;

    public bool ShowPrizeIndexLabel = false;

    public void CardPressed(Card3D card)
    {
        // A running shake or press blocks a new press, so a second press does not restart either
        // animation.
        if (cardShakeAnimCoroutine != null || cardPressAnimCoroutine != null)
        {
            return; 
        }
        var slotMover = card.positioner.CurrentMover as CardRectTransformMover;
        if (slotMover != null) 
        {
            // The holder's initScale is passed as the reference scale, and SetPressedToNull clears
            // the handle when the animation invokes it.
            cardPressAnimCoroutine = StartCoroutine(CardPresetAnimations.SlotIsPressedAnim(slotMover.MyRect, card.positioner.CurrentMover.initScale, SetPressedToNull));
            slotMover.MyRect.pivot = new Vector2(.5f, .5f);
        }
    }

    public void CardUnPressed(Card3D card)
    {
        if (cardPressAnimCoroutine != null)
        {
            StopCoroutine(cardPressAnimCoroutine);
            cardPressAnimCoroutine = null;
        }

        var slotMover = card.positioner.CurrentMover as CardRectTransformMover;
        if (slotMover != null)
        {
            // The release animation's handle is not kept, so only the press and shake handles gate
            // later presses.
            StartCoroutine(CardPresetAnimations.SlotUnPressedAnim(slotMover.MyRect, card.positioner.CurrentMover.initScale, SetPressedToNull));
        }
    }

    public void CardReleased(Card3D card)
    {
        isPressed = false;
        CardUnPressed(card);
    }

    public void InvalidSelection(Card3D card)
    {
        if (cardShakeAnimCoroutine != null)
        {
            return;
        }
        // Only a running shake blocks this. The cant-draw sound plays only when the audio
        // collection exists.
        var slotMover = card.positioner.CurrentMover as CardRectTransformMover;
        if (slotMover != null)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cantDraw);
            System.Action cb = SetInvalidToNull;
            cardShakeAnimCoroutine = StartCoroutine(CardPresetAnimations.InvalidSelectionSlotUI(slotMover.MyRect, cb));
        }
    }

    private void SetPressedToNull()
    {
        cardPressAnimCoroutine = null;
    }

    private void SetInvalidToNull()
    {
        cardShakeAnimCoroutine = null;
    }
    #endregion

    protected Vector3 GetTargetScale()
    {
        var scale = MyRect.GetCardFitScale();
        return new Vector3(scale, scale, scale);
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(new CardReparentAnimation(MyRect, true), this);
        pos.QueueAnimation(GetInstantAnimToFinalLocation(pos), this);
    }

    protected abstract CardAnimTimed GetInstantAnimToFinalLocation(CardPositioner pos);

    protected virtual void TogglePrizeSlotIndex(CardPositioner positioner)
    {
        var index = positioner.card.positioner.CardOrder;
        positioner.card.view.ShowPrizeIndex(index, positioner.card.IsPrivate);
    }
}
